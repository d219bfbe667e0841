/*
 * Abstract base for output processors: it supplies an empty name and description and a display
 * priority of 5, and leaves Process and the three support flags to each subclass.
 */
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.API
{
	public abstract class BaseOutputProcessor : IDAOutputProcessor
	{
		#region IDAProcessor Members
		protected string _description = "";
		public virtual string Description { get { return _description; } }
		protected string _name = "";
		public virtual string Name { get { return _name; } }
		protected int _priority = 5;
		public virtual int DisplayPriority { get { return _priority; } }
		/// <summary>
		/// Not virtual, so every subclass reports true here, unlike RequiresArcFM, which each
		/// subclass decides.
		/// </summary>
		public bool UsesArcFM => true;
		public abstract bool RequiresArcFM { get; }
		#endregion

		public abstract OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment);
		public abstract bool SupportsBaseline { get; }
		public abstract bool SupportsDBCompare { get; }
		public abstract bool SupportsSSCompare { get; }
	}
}
