/*
 * Base for representations that are compared between a source and a target, keyed by an identifier
 * of type I. Flags set by the caller (IsNew, IsMissingFromTarget, IsMarkedForDeletion,
 * ExistsInSource) drive the deletion decisions. HasChanges also reads the Changed flag of each
 * tracked value property. MetadataRep and RenameableRep add descriptive text and rename data on
 * top.
 */
using System;
using System.Reflection;
using ESRI.ArcGIS.Geometry;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class BaseRep<I>
    {

        private I _id;

        public BaseRep(I id)
        {
            _id = id;
        }

        public I Id
        {
            get
            {
                return _id;
            }
            protected set
            {
                _id = value;
            }
        }

        public virtual bool IsSameID(I id)
        {
            return id.Equals(_id);
        }

        public bool IsNew { get; set; }
        public bool IsMissingFromTarget { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        public bool ExistsInSource { get; set; }

        public bool IsDeletedAnyWay
        {
            get
            {
                return IsMissingFromTarget || IsMarkedForDeletion;
            }
        }

        /// <summary>
        /// True for an item flagged as deleted in either way that ShouldDelete would still not
        /// delete. For example, an item missing from the target when considerMissing is false is
        /// ignored.
        /// </summary>
        public bool ShouldIgnore(bool considerMarkedForDelete, bool considerMissing)
        {
            return IsDeletedAnyWay && !ShouldDelete(considerMarkedForDelete, considerMissing);
        }

        /// <summary>
        /// Deletion needs the item to exist in the source, plus at least one deletion flag that the
        /// caller has chosen to honour.
        /// </summary>
        public bool ShouldDelete(bool considerMarkedForDelete, bool considerMissing)
        {
            if (ExistsInSource && ((considerMarkedForDelete && IsMarkedForDeletion) || (considerMissing && IsMissingFromTarget)))
            {
                return true;
            }
            return false;
        }

        public SimpleRep GetSimpleRep()
        {
            return new SimpleRep()
            {
                Name = _id.ToString(),
                IsNew = IsNew,
                IsDeleted = IsDeletedAnyWay
            };
        }

        /// <summary>
        /// Deletion flags or newness count as a change before any property is examined. Otherwise
        /// only properties whose type directly derives from a closed BaseValue&lt;&gt; are read. A
        /// property declared as BaseValue&lt;T&gt; itself, or as a deeper subclass, is not checked.
        /// </summary>
        public virtual bool HasChanges()
        {
            Type t = GetType();
            PropertyInfo[] propertyInfos = t.GetProperties();

            if (ExistsInSource && (IsMissingFromTarget || IsMarkedForDeletion)) return true;
            else if (IsNew || IsMissingFromTarget) return true;
            else
            {
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    if (propertyInfo.PropertyType != null && propertyInfo.PropertyType.BaseType != null && propertyInfo.PropertyType.BaseType.IsGenericType)
                    {
                        if (propertyInfo.PropertyType.BaseType.GetGenericTypeDefinition() == typeof(BaseValue<>))
                        {
                            object o = propertyInfo.GetValue(this,null);
                            // Changed is read by name through reflection because the value type's
                            // generic argument is not known here.
                            PropertyInfo p = propertyInfo.PropertyType.GetProperty("Changed");
                            bool changed = (bool)p.GetValue(o, null);
                            if (changed) return true;
                        }
                    }
                }

                return false;
            }
        }
            
        public bool Read { get; set; }
    }

    [Serializable]
    public class RenameableRep : MetadataRep<string>
    {
        public RenameableRep(string id) : base(id) { }
        public string OldId { get; set; }
        public bool IsRenamed { get; set; }
    }

    [Serializable]
    public class MetadataRep<I> : BaseRep<I>
    {
        public MetadataRep(I id) : base(id) { }
        public string LongDescription { get; set; }
        public string VersionChanged { get; set; }
        public string ChangeSource { get; set; }
    }

    public class SimpleRep
    {
        public string Name { get; set; }
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }
    }
}
