namespace SelviTix.Modeler.Core.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Bu sınıf ResGen veya Visual Studio gibi bir araç aracılığıyla StronglyTypedResourceBuilder
    // sınıfı tarafından otomatik olarak oluşturuldu.
    // Üye eklemek veya kaldırmak için .ResX dosyasını düzenleyin, ardından da /str seçeneği ile
    // ResGen'i yeniden çalıştırın veya VS projenizi yeniden oluşturun.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Bu sınıf tarafından kullanılan önbelleğe alınmış ResourceManager örneğini döndürür.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelviTix.Modeler.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Geçerli iş parçacığının CurrentUICulture özelliğini, bu güçlü olarak yazılmış kaynak sınıfını
        ///   kullanan tüm kaynak aramaları için geçersiz kıl.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Delete of annotation feature class {0} because copy failed.
        ///Please delete the table and the rerun.
        ///
        ///{1}
        ///
        ///{2}
        ///(Did you include the map name in the source database annotation class?)
        ///
        ///{3}
        ///
        ///Are you also sure the workspace of the source database is correct? Might it be in a different file gdb?
        ///{4} .
        /// </summary>
        internal static string ERR_ANNO_CLASS_DELETE {
            get {
                return ResourceManager.GetString("ERR_ANNO_CLASS_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source database workspace. Please check the path and connecting user name .
        /// </summary>
        internal static string ERR_DSNAME_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_DSNAME_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No required fields are present in the table {0}. Please examine all fields in this table or delete it if unnecessary.
        /// </summary>
        internal static string ERR_ET_NOREQUIREDFIELDS {
            get {
                return ResourceManager.GetString("ERR_ET_NOREQUIREDFIELDS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to enable editor tracking for {0} because no created and last edited fields are present.
        /// </summary>
        internal static string ERR_ET_UNABLETOENABLE {
            get {
                return ResourceManager.GetString("ERR_ET_UNABLETOENABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source feature dataset {0} in the database.
        /// </summary>
        internal static string ERR_FDS_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_FDS_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source feature class {0} in the database.
        /// </summary>
        internal static string ERR_FIELD_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_FIELD_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot add edge rule to geometric network {0} because referenced rule {1} is not found. {2}.
        /// </summary>
        internal static string ERR_GN_EDGERULE_REF {
            get {
                return ResourceManager.GetString("ERR_GN_EDGERULE_REF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Extra feature class {0} is present in the geometric network. {1}.
        /// </summary>
        internal static string ERR_GN_FC_EXTRA {
            get {
                return ResourceManager.GetString("ERR_GN_FC_EXTRA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Referenced feature class {0} in the geometric network is not found. {1}.
        /// </summary>
        internal static string ERR_GN_FC_MISSING {
            get {
                return ResourceManager.GetString("ERR_GN_FC_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot add junction rule to geometric network {0} because referenced rule {1} is not found. {2}.
        /// </summary>
        internal static string ERR_GN_JUNCRULE_REF {
            get {
                return ResourceManager.GetString("ERR_GN_JUNCRULE_REF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source database object class {0} in the database. Similar objects: {1}. Did you correctly set the Read Modelnames XML?
        /// </summary>
        internal static string ERR_OC_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_OC_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source relationship class {0} in the database.
        /// </summary>
        internal static string ERR_REL_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_REL_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sync failure: The domain {0} is not found in the source geodatabase.
        /// </summary>
        internal static string ERR_SS_DOMAIN_NOTFOUND {
            get {
                return ResourceManager.GetString("ERR_SS_DOMAIN_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sync failure: field {0} in table {1} has a domain but a blank domain value description.
        /// </summary>
        internal static string ERR_SS_DOMAINVALDESC_BLANK {
            get {
                return ResourceManager.GetString("ERR_SS_DOMAINVALDESC_BLANK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sync failure: The feature dataset {0} is not found in the source geodatabase.
        /// </summary>
        internal static string ERR_SS_FDS_NOTFOUND {
            get {
                return ResourceManager.GetString("ERR_SS_FDS_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The field name {0} is too long, must be less than 31 characters in length {1}.
        /// </summary>
        internal static string ERR_SS_FIELDNAME_TOOLONG {
            get {
                return ResourceManager.GetString("ERR_SS_FIELDNAME_TOOLONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sync failure: The fields table {0} is not found in the source geodatabase.
        /// </summary>
        internal static string ERR_SS_FIELDS_TABLE_NOTFOUND {
            get {
                return ResourceManager.GetString("ERR_SS_FIELDS_TABLE_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Source table {0} has been duplicated in the database.
        /// </summary>
        internal static string ERR_SS_TABLE_DUPLICATED {
            get {
                return ResourceManager.GetString("ERR_SS_TABLE_DUPLICATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid Source geometric network edge feature class {0} - does not have subtypes defined! You must enter subtypes.
        /// </summary>
        internal static string ERR_SSGN_EDGE_FC_NOSUBTYPE {
            get {
                return ResourceManager.GetString("ERR_SSGN_EDGE_FC_NOSUBTYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid source geometric network element rule invalid: must specify field {0} and subtype all / number for class {1}.
        /// </summary>
        internal static string ERR_SSGN_FCNOTASSIGNED {
            get {
                return ResourceManager.GetString("ERR_SSGN_FCNOTASSIGNED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid source geometric network element rule invalid: no feature class {0} found.
        /// </summary>
        internal static string ERR_SSGN_FCNOTEXIST {
            get {
                return ResourceManager.GetString("ERR_SSGN_FCNOTEXIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalud Source geometric network junction feature class {0} - does not have subtypes defined! You must enter subtypes.
        /// </summary>
        internal static string ERR_SSGN_JUNC_FC_NOSUBTYPE {
            get {
                return ResourceManager.GetString("ERR_SSGN_JUNC_FC_NOSUBTYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot open the source table {0} in the database.
        /// </summary>
        internal static string ERR_TABLE_CANNOTOPEN {
            get {
                return ResourceManager.GetString("ERR_TABLE_CANNOTOPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set default value {0} for {1}, {2} ({3}).
        /// </summary>
        internal static string ERR_U_DEFVAL_SET {
            get {
                return ResourceManager.GetString("ERR_U_DEFVAL_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set subtype default value {0} for {1}, {2} subtype {3}.
        /// </summary>
        internal static string ERR_U_DEFVALSUBTYPE_SET {
            get {
                return ResourceManager.GetString("ERR_U_DEFVALSUBTYPE_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to delete {0} domain for field {1}.
        /// </summary>
        internal static string ERR_U_DOMAIN_DELETE {
            get {
                return ResourceManager.GetString("ERR_U_DOMAIN_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set domain description for {0} to {1}.
        /// </summary>
        internal static string ERR_U_DOMAINDESC_SET {
            get {
                return ResourceManager.GetString("ERR_U_DOMAINDESC_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add domain value {0} name next {1} to {2}.
        /// </summary>
        internal static string ERR_U_DOMAINVALUE_ADD {
            get {
                return ResourceManager.GetString("ERR_U_DOMAINVALUE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to delete domain value {0} next {1} from {2}.
        /// </summary>
        internal static string ERR_U_DOMAINVALUE_DELETE {
            get {
                return ResourceManager.GetString("ERR_U_DOMAINVALUE_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add feature dataset {0}.
        /// </summary>
        internal static string ERR_U_FDS_ADD {
            get {
                return ResourceManager.GetString("ERR_U_FDS_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add field {0} on {1} ({2}).
        /// </summary>
        internal static string ERR_U_FIELD_ADD {
            get {
                return ResourceManager.GetString("ERR_U_FIELD_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to delete field {0} on {1} ({2}).
        /// </summary>
        internal static string ERR_U_FIELD_DELETE {
            get {
                return ResourceManager.GetString("ERR_U_FIELD_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to delete and re-create field {0} on {1} ({2}) with new length/precision/scale.
        /// </summary>
        internal static string ERR_U_FIELD_RECREATE {
            get {
                return ResourceManager.GetString("ERR_U_FIELD_RECREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set domain {0} for {1}, {2} ({3}).
        /// </summary>
        internal static string ERR_U_FIELDDOMAIN_SET {
            get {
                return ResourceManager.GetString("ERR_U_FIELDDOMAIN_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set subtype valid domain {0} for {1}, {2} subtype {3}.
        /// </summary>
        internal static string ERR_U_FIELDDOMAINSUBTYPE_SET {
            get {
                return ResourceManager.GetString("ERR_U_FIELDDOMAINSUBTYPE_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add Global ID on {0} ({1}).
        /// </summary>
        internal static string ERR_U_GLOBALID_ADD {
            get {
                return ResourceManager.GetString("ERR_U_GLOBALID_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add  {0} relationship class from {1} to {2} ({3}).
        /// </summary>
        internal static string ERR_U_REL_ADD {
            get {
                return ResourceManager.GetString("ERR_U_REL_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set spatial ref. Error {0} .
        /// </summary>
        internal static string ERR_U_SPATREF {
            get {
                return ResourceManager.GetString("ERR_U_SPATREF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set subtype field {0} in {1}, {2} ({3}).
        /// </summary>
        internal static string ERR_U_SUBTYPEFIELD_SET {
            get {
                return ResourceManager.GetString("ERR_U_SUBTYPEFIELD_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to add table {0} with {1} fields due to {2}.
        /// </summary>
        internal static string ERR_U_TABLE_ADD {
            get {
                return ResourceManager.GetString("ERR_U_TABLE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to move table {0} into FDS {1} due to {2}.
        /// </summary>
        internal static string ERR_U_TABLE_MOVE {
            get {
                return ResourceManager.GetString("ERR_U_TABLE_MOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to register table {0} as versioned ({1}).
        /// </summary>
        internal static string ERR_U_TABLE_NOTREG {
            get {
                return ResourceManager.GetString("ERR_U_TABLE_NOTREG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unable to set table alias for {0} to {1}.
        /// </summary>
        internal static string ERR_U_TABLEALIAS_SET {
            get {
                return ResourceManager.GetString("ERR_U_TABLEALIAS_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the following Global ID(s) before proceeding: {0}.
        /// </summary>
        internal static string INST_GLOBALID_PLEASEDELETE {
            get {
                return ResourceManager.GetString("INST_GLOBALID_PLEASEDELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the following feature dataset(s) and rerun: {0}.
        /// </summary>
        internal static string INST_PLEASEDELETEFDS {
            get {
                return ResourceManager.GetString("INST_PLEASEDELETEFDS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the following table(s), feature class(es), or object class(es) and rerun: {0}.
        /// </summary>
        internal static string INST_PLEASEDELETETABLE {
            get {
                return ResourceManager.GetString("INST_PLEASEDELETETABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the M:M relationship class {0} and recreate with Modeler.
        /// </summary>
        internal static string INST_RELNOTDROPPEDM2M {
            get {
                return ResourceManager.GetString("INST_RELNOTDROPPEDM2M", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the M:M relationship class {0} and recreate with Python tools or ModelBuilder.
        /// </summary>
        internal static string INST_RELNOTUPDATEDM2M {
            get {
                return ResourceManager.GetString("INST_RELNOTUPDATEDM2M", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You must delete the table {0} and rerun: {1}.
        /// </summary>
        internal static string INST_TABLE_PLEASEDELETE {
            get {
                return ResourceManager.GetString("INST_TABLE_PLEASEDELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Editor tracking enabled on {0}.
        /// </summary>
        internal static string MSG_ET_EDITORTRACKINGENABLED {
            get {
                return ResourceManager.GetString("MSG_ET_EDITORTRACKINGENABLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Enabling editor tracking on {0}.
        /// </summary>
        internal static string MSG_ET_ENABLINGEDITORTRACKING {
            get {
                return ResourceManager.GetString("MSG_ET_ENABLINGEDITORTRACKING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding edge rules for geometric network {0}.
        /// </summary>
        internal static string MSG_GN_ADDINGEDGERULES {
            get {
                return ResourceManager.GetString("MSG_GN_ADDINGEDGERULES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding junction rules for geometric network {0}.
        /// </summary>
        internal static string MSG_GN_ADDINGJUNCTIONRULES {
            get {
                return ResourceManager.GetString("MSG_GN_ADDINGJUNCTIONRULES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Dropping rules for geometric network {0}.
        /// </summary>
        internal static string MSG_GN_DROPPINGRULES {
            get {
                return ResourceManager.GetString("MSG_GN_DROPPINGRULES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding edge rule {0} to geometric network {1}.
        /// </summary>
        internal static string MSG_GN_EDGERULE_ADD {
            get {
                return ResourceManager.GetString("MSG_GN_EDGERULE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Added edge rule {0} for {1} {2}, sub-type {3} connecting to {4} {5}, sub-type {6} via edges {7}.
        /// </summary>
        internal static string MSG_GN_EDGERULE_ADDED {
            get {
                return ResourceManager.GetString("MSG_GN_EDGERULE_ADDED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding junction rule {0} to geometric network {1}.
        /// </summary>
        internal static string MSG_GN_JUNCRULE_ADD {
            get {
                return ResourceManager.GetString("MSG_GN_JUNCRULE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skipping rules for geometric network {0}.
        /// </summary>
        internal static string MSG_GN_SKIPPINGRULES {
            get {
                return ResourceManager.GetString("MSG_GN_SKIPPINGRULES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting annotation class {0} create properties to {1} scale: {2}.
        /// </summary>
        internal static string MSG_U_ANNO_CREATEPROPS_SET {
            get {
                return ResourceManager.GetString("MSG_U_ANNO_CREATEPROPS_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting annotation class {0} export properties to {1}.
        /// </summary>
        internal static string MSG_U_ANNO_EXPPROPS_SET {
            get {
                return ResourceManager.GetString("MSG_U_ANNO_EXPPROPS_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding annotation class {0}.
        /// </summary>
        internal static string MSG_U_ANNOCLASS_ADD {
            get {
                return ResourceManager.GetString("MSG_U_ANNOCLASS_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding annotation feature class {0}.
        /// </summary>
        internal static string MSG_U_ANNOFC_ADD {
            get {
                return ResourceManager.GetString("MSG_U_ANNOFC_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting label for {0} to {1}; HTML {2}.
        /// </summary>
        internal static string MSG_U_ANNOFONT_SET {
            get {
                return ResourceManager.GetString("MSG_U_ANNOFONT_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting halos for {0} to {1}, {2}, {3}, {4}.
        /// </summary>
        internal static string MSG_U_ANNOHALO_SET {
            get {
                return ResourceManager.GetString("MSG_U_ANNOHALO_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Changing {0}(table){1}(featurelayer) {2}(feature).
        /// </summary>
        internal static string MSG_U_CHANGETABLETYPE {
            get {
                return ResourceManager.GetString("MSG_U_CHANGETABLETYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} changes found:  {1} fields, {2} tables, {3} relationship classes, {4} domains, {5} feature datasets .
        /// </summary>
        internal static string MSG_U_DBCHANGECOUNT {
            get {
                return ResourceManager.GetString("MSG_U_DBCHANGECOUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting default value {0} for {1}, {2} ({3}).
        /// </summary>
        internal static string MSG_U_DEFVAL_SET {
            get {
                return ResourceManager.GetString("MSG_U_DEFVAL_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting subtype default value {0} for {1}, {2} subtype {3}.
        /// </summary>
        internal static string MSG_U_DEFVALSUBTYPE_SET {
            get {
                return ResourceManager.GetString("MSG_U_DEFVALSUBTYPE_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding domain {0}, range {1}, domain type {2}, field type {3}, splittable {4} .
        /// </summary>
        internal static string MSG_U_DOMAIN_ADD {
            get {
                return ResourceManager.GetString("MSG_U_DOMAIN_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Deleting {0} domain for field {1}.
        /// </summary>
        internal static string MSG_U_DOMAIN_DELETE {
            get {
                return ResourceManager.GetString("MSG_U_DOMAIN_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting domain description for {0} to {1}.
        /// </summary>
        internal static string MSG_U_DOMAINDESC_SET {
            get {
                return ResourceManager.GetString("MSG_U_DOMAINDESC_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding domain value name {0} value {1} to {2} domain.
        /// </summary>
        internal static string MSG_U_DOMAINVALUE_ADD {
            get {
                return ResourceManager.GetString("MSG_U_DOMAINVALUE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Deleting domain value name {0} value {1}  from {2} domain.
        /// </summary>
        internal static string MSG_U_DOMAINVALUE_DELETE {
            get {
                return ResourceManager.GetString("MSG_U_DOMAINVALUE_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding editor tracking fields to {0}.
        /// </summary>
        internal static string MSG_U_EDITTRACFIELD_ADD {
            get {
                return ResourceManager.GetString("MSG_U_EDITTRACFIELD_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding feature dataset {0}.
        /// </summary>
        internal static string MSG_U_FDS_ADD {
            get {
                return ResourceManager.GetString("MSG_U_FDS_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding field {0} to {1} ({2}).
        /// </summary>
        internal static string MSG_U_FIELD_ADD {
            get {
                return ResourceManager.GetString("MSG_U_FIELD_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Deleting field {0} on {1} ({2}).
        /// </summary>
        internal static string MSG_U_FIELD_DELETE {
            get {
                return ResourceManager.GetString("MSG_U_FIELD_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Deleting and recreating field {1} on {2} ({3}) because of name, type, or domain change.
        /// </summary>
        internal static string MSG_U_FIELD_RECREATE {
            get {
                return ResourceManager.GetString("MSG_U_FIELD_RECREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting field alias for {0} to {1}.
        /// </summary>
        internal static string MSG_U_FIELDALIAS_SET {
            get {
                return ResourceManager.GetString("MSG_U_FIELDALIAS_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting domain {0} for {1}, {2} ({3}).
        /// </summary>
        internal static string MSG_U_FIELDDOMAIN_SET {
            get {
                return ResourceManager.GetString("MSG_U_FIELDDOMAIN_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting subtype valid domain {0} for {1}, {2} subtype {3}.
        /// </summary>
        internal static string MSG_U_FIELDDOMAINSUBTYPE_SET {
            get {
                return ResourceManager.GetString("MSG_U_FIELDDOMAINSUBTYPE_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding Global ID on {0} ({1}).
        /// </summary>
        internal static string MSG_U_GLOBALID_ADD {
            get {
                return ResourceManager.GetString("MSG_U_GLOBALID_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding  {0} relationship class from {1} to {2} ({3}).
        /// </summary>
        internal static string MSG_U_REL_ADD {
            get {
                return ResourceManager.GetString("MSG_U_REL_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Deleting {0} relationship class in database.
        /// </summary>
        internal static string MSG_U_REL_DELETE {
            get {
                return ResourceManager.GetString("MSG_U_REL_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skipping table {0} because not a geodatabase table (relationship class?).
        /// </summary>
        internal static string MSG_U_SKIPPINGTABLENOTGDB {
            get {
                return ResourceManager.GetString("MSG_U_SKIPPINGTABLENOTGDB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding subtype {0} on {1} ({2}).
        /// </summary>
        internal static string MSG_U_SUBTYPE_ADD {
            get {
                return ResourceManager.GetString("MSG_U_SUBTYPE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Removing subtype {0} on {1} ({2}).
        /// </summary>
        internal static string MSG_U_SUBTYPE_DELETE {
            get {
                return ResourceManager.GetString("MSG_U_SUBTYPE_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Updating subtype {0} on {1} ({2}).
        /// </summary>
        internal static string MSG_U_SUBTYPE_UPDATE {
            get {
                return ResourceManager.GetString("MSG_U_SUBTYPE_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting subtype field {0} in {1}, {2} ({3}).
        /// </summary>
        internal static string MSG_U_SUBTYPEFIELD_SET {
            get {
                return ResourceManager.GetString("MSG_U_SUBTYPEFIELD_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding table {0} with {1} fields.
        /// </summary>
        internal static string MSG_U_TABLE_ADD {
            get {
                return ResourceManager.GetString("MSG_U_TABLE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Setting table alias for {0} to {1}.
        /// </summary>
        internal static string MSG_U_TABLEALIAS_SET {
            get {
                return ResourceManager.GetString("MSG_U_TABLEALIAS_SET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Moving table {0} into feature dataset {1}.
        /// </summary>
        internal static string MSG_U_TABLEFDS_MOVE {
            get {
                return ResourceManager.GetString("MSG_U_TABLEFDS_MOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Updating annotation classes...
        /// </summary>
        internal static string MSG_U_UPDATINGANNO {
            get {
                return ResourceManager.GetString("MSG_U_UPDATINGANNO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Updating database.
        /// </summary>
        internal static string MSG_U_UPDATINGDB {
            get {
                return ResourceManager.GetString("MSG_U_UPDATINGDB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Source Index Table Not Present - Check the options and switches used. Critical indexing details cannot be automatically created.
        /// </summary>
        internal static string WARN_INDEX_TABLE_NOT_PRESENT {
            get {
                return ResourceManager.GetString("WARN_INDEX_TABLE_NOT_PRESENT", resourceCulture);
            }
        }
    }
}
