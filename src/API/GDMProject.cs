/*
 * Describes a modeler project stored as a subkey of the current user's registry, named by the
 * project id and holding name, connection path and owner values. Projects enumerates those subkeys
 * and moves any found under the older key to the newer one, while Save and Delete write or remove
 * a single subkey. GDBUtils resolves the connection path in two ways. One is an open workspace,
 * which CleanupWorkspace later releases. The other is a set of connection properties, which
 * GetProjectInfo and GetProjectInformation turn into display text.
 */
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SelviTix.Modeler.Core.API
{
	public class GDMProject : INotifyPropertyChanged
	{
		#region Properties
		public string Name { get; set; }
		#region Folder
		/// <summary>
		/// Built from Name with every invalid file-name character replaced by an underscore, so
		/// "A:B" becomes folder "A_B" under the configured project folder; Name must be non-null.
		/// </summary>
		public string OutputFolder
		{
			get
			{
				string output = Name;
				foreach (char i in Path.GetInvalidFileNameChars())
				{
					output = output.Replace(i, '_');
				}

				return System.IO.Path.Combine(GDMSettings.CurrentInstance.ProjectFolder, output);
			}
		}
		#endregion
		#region DatabaseConnectionPath
		private string _wspath;
		public string DatabaseConnectionPath
		{
			get { return _wspath; }
			set { _wspath = value; }
		}
		#endregion
		#region DatabaseConnection
		private ESRI.ArcGIS.Geodatabase.IWorkspace _ws;
		public ESRI.ArcGIS.Geodatabase.IWorkspace DatabaseConnection
		{
			// Every read opens the workspace again through GetWorkspace2 and keeps the newest
			// result in _ws, the reference CleanupWorkspace releases.
			get
			{
				_ws = GDBUtils.GetWorkspace2(_wspath);
				return _ws;
			}
		} 
		#endregion
		#region Owner
		public string Owner { get; set; }
		#endregion
		#endregion Properties

		#region private members
		/// <summary>
		/// Registry subkey name of this project, tying Save and Delete to the same entry.
		/// </summary>
		private string _id;
		#endregion

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region CTOR
		public GDMProject (string id)
		{
			_id = id;
		}
		/// <summary>
		/// A new project gets a fresh GUID in braced form as its id, so its first Save creates a
		/// new subkey.
		/// </summary>
		public GDMProject ()
		{
			_id = Guid.NewGuid().ToString("b");
		}
		#endregion
		/// <summary>
		/// Releases the workspace from the last DatabaseConnection read and clears the field, so a
		/// second call does nothing.
		/// </summary>
		public void CleanupWorkspace()
		{
			if(_ws != null)
			{
				// Only a COM workspace has a reference to release; the stand-in's is a plain object.
				if (System.Runtime.InteropServices.Marshal.IsComObject(_ws))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(_ws);
				_ws = null;
			}
		}
		#region methods
		/// <summary>
		/// Opens the projects key for writing, creating it when absent, then creates or opens this
		/// project's subkey and overwrites its three values; a null Name, path or Owner makes
		/// SetValue throw.
		/// </summary>
		public void Save()
		{
			string subkey = @"Software\OBLAVO\GeoDataModeler\Projects";
			RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, true);

			if (key == null)
				key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree);

			RegistryKey pKey = key.CreateSubKey(_id);
			pKey.SetValue("Name", Name);
			pKey.SetValue("DatabaseConnection", this.DatabaseConnectionPath);
			pKey.SetValue("Owner", this.Owner);
			pKey.Close();
			key.Close();
		}
		public void Delete()
		{
			string subkey = @"Software\OBLAVO\GeoDataModeler\Projects";
			RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, true);

			if (key == null)
				key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
			// DeleteSubKey throws when no subkey with this id exists, as for a project that was
			// never saved.
			key.DeleteSubKey(_id);
			key.Close();
		}
		public override string ToString()
		{
			return Name;
		}
		/// <summary>
		/// Returns null when the connection path cannot be resolved or any step throws; otherwise
		/// fills Type and Description according to the workspace kind.
		/// </summary>
		public ProjectInfo GetProjectInfo()
		{
			try
			{
				ProjectInfo info = new ProjectInfo();

				string file;
				ESRI.ArcGIS.Geodatabase.esriWorkspaceType type;
				if (!GDBUtils.GetWorkspaceProperties(DatabaseConnectionPath, out file, out type))
					return null;

				if (type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriRemoteDatabaseWorkspace)
				{
					// sde connection
					ESRI.ArcGIS.Geodatabase.IWorkspaceFactory factory = new ESRI.ArcGIS.DataSourcesGDB.SdeWorkspaceFactoryClass();

					var propset = factory.ReadConnectionPropertiesFromFile(file);
					propset.GetAllProperties(out object n, out object v);
					string[] names = (string[])n;
					object[] values = (object[])v;
					string conProps = "";

					Dictionary<string, object> props = new Dictionary<string, object>();
					// Names and values come back as parallel arrays; a repeated name would make
					// Add throw, and the catch below then returns null.
					for (int i = 0; i < names.Length; i++)
					{
						props.Add(names[i], values[i]);

						conProps += names[i] + ": " + values[i]?.ToString() + Environment.NewLine;
					}

					TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;

					// A DBCLIENT of "oracle" becomes "Oracle Database"; without it the generic
					// label is used.
					if (props.ContainsKey("DBCLIENT"))
						info.Type = textInfo.ToTitleCase((string)props["DBCLIENT"]) + " Database";
					else
						info.Type = "Enterprise Database";

					string description = "";
					if (props.ContainsKey("DB_CONNECTION_PROPERTIES"))
						description += props["DB_CONNECTION_PROPERTIES"];
					else if (props.ContainsKey("INSTANCE"))
						description += props["INSTANCE"];
					description += Environment.NewLine;

					description += Owner + " schema" + Environment.NewLine;

					if (props.ContainsKey("USER"))
						description += "Connecting as " + props["USER"];
					else if (props.ContainsKey("AUTHENTICATION_MODE") && (string)props["AUTHENTICATION_MODE"] == "OSA")
						description += "Connecting as the logged in user";
					else
						description += "Unknown user connection";

					info.Description = description;
				}
				else if (type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriLocalDatabaseWorkspace)
				{
					// A local path ending in neither extension leaves Type null while Description
					// still holds the path.
					if (file.ToLower().EndsWith(".gdb"))
						info.Type = "File Geodatabase";
					else if (file.ToLower().EndsWith(".mdb"))
						info.Type = "Personal Geodatabase";

					info.Description = file;
				}
				return info;
			}
			catch { }
			return null;
		}
		/// <summary>
		/// Builds the same facts as GetProjectInfo as one multi-line string, joining type and
		/// location with " @ ", and returns an empty string wherever GetProjectInfo returns null; a
		/// local file with neither extension also gives an empty string.
		/// </summary>
		public string GetProjectInformation()
		{
			try
			{
				// determine the type of database connection
				string file;
				ESRI.ArcGIS.Geodatabase.esriWorkspaceType type;
				if(!GDBUtils.GetWorkspaceProperties(DatabaseConnectionPath, out file, out type))
					return "";

				if (type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriRemoteDatabaseWorkspace)
				{
					// sde connection
					ESRI.ArcGIS.Geodatabase.IWorkspaceFactory factory = new ESRI.ArcGIS.DataSourcesGDB.SdeWorkspaceFactoryClass();

					var propset = factory.ReadConnectionPropertiesFromFile(file);
					propset.GetAllProperties(out object n, out object v);
					string[] names = (string[])n;
					object[] values = (object[])v;
					string conProps = "";

					Dictionary<string, object> props = new Dictionary<string, object>();
					for (int i = 0; i < names.Length; i++)
					{
						props.Add(names[i], values[i]);

						conProps += names[i] + ": " + values[i]?.ToString() + Environment.NewLine;
					}

					System.Globalization.TextInfo info = System.Globalization.CultureInfo.CurrentCulture.TextInfo;

					string output = "";

					if (props.ContainsKey("DBCLIENT"))
						output += info.ToTitleCase((string)props["DBCLIENT"]) + " Database @ ";
					else
						output += "Enterprise Database @ ";

					// DB_CONNECTION_PROPERTIES is preferred over INSTANCE for the location; with
					// neither, only the line break follows "@ ".
					if (props.ContainsKey("DB_CONNECTION_PROPERTIES"))
						output += props["DB_CONNECTION_PROPERTIES"];
					else if (props.ContainsKey("INSTANCE"))
						output += props["INSTANCE"];
					output += Environment.NewLine;

					output += Owner + " schema" + Environment.NewLine;

					if (props.ContainsKey("USER"))
						output += "Connecting as " + props["USER"];
					else if (props.ContainsKey("AUTHENTICATION_MODE") && (string)props["AUTHENTICATION_MODE"] == "OSA")
						output += "Connecting as the logged in user";
					else
						output += "Unknown user connection";
					return output;
				}
				else if(type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriLocalDatabaseWorkspace)
				{
					if (file.ToLower().EndsWith(".gdb"))
						return "File Geodatabase @ " + file;
					else if (file.ToLower().EndsWith(".mdb"))
						return "Personal Geodatabase @ " + file;
				}
			}
			catch { }
			return "";
		}
		#endregion

		public class ProjectInfo
		{
			public string Type { get; set; }
			public string Description { get; set; }
		}

		#region statics
		/// <summary>
		/// Reads the older key first; when it exists, the newer key is not read. Each project found
		/// there is copied by Save into the newer key under the same id, and the whole older tree
		/// is deleted afterward. Returns an empty list when neither key exists, otherwise the
		/// projects ordered by Name.
		/// </summary>
		public static IEnumerable<GDMProject> Projects
		{
			get
			{
				string subkey = @"Software\OBLAVO\DataModelArchitect\Projects";
				RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, false);
				bool isOldKey = true;
				if (key == null)
				{
					string subkey2 = @"Software\OBLAVO\GeoDataModeler\Projects";
					key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey2, false);
					isOldKey = false;
				}

				List<GDMProject> spaces = new List<GDMProject>();

				if (key == null)
				{
					return spaces;
				}

				string[] names = key.GetSubKeyNames();
				foreach (var n in names)
				{
					RegistryKey pKey = key.OpenSubKey(n);
					GDMProject p = new GDMProject(n);
					{
						p.Name = (string)pKey.GetValue("Name");
						p.DatabaseConnectionPath = (string)pKey.GetValue("DatabaseConnection");
						p.Owner = (string)pKey.GetValue("Owner");
					}
					pKey.Close();

					spaces.Add(p);
					// Save runs before the older tree is deleted below, so every project is copied
					// before its source goes.
					if (isOldKey)
						p.Save();
				}
				key.Close();
				if(isOldKey)
				{
					Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\OBLAVO\DataModelArchitect");
				}
				return spaces.OrderBy(w => w.Name);
			}
		}
		#endregion
	}
}
