/*
 * Parses the command line, keeps settings and projects through the core's own types, and runs one
 * processor against a project's geodatabase. Main picks a command from the first argument and
 * exits with 0 on success, 1 on failure and 2 on a usage error. A run parses its options, checks
 * the mode, the projects, the processor and the license, and only then sets the shared GDMApp
 * state. It then reads the database, merges in a spreadsheet or a second database, validates, and
 * hands the result to an output or action processor. The project's workspace is cleaned up however
 * that part ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.Processors;
using SelviTix.Modeler.Core.Readers;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.SSSchema;
using SelviTix.Modeler.Core.Utilities;

namespace SelviTix.Modeler
{
    /// <summary>
    /// The command-line start of the modeler: keeps settings and projects, and runs a processor on
    /// a project's geodatabase.
    /// </summary>
    public static class Program
    {
        private const string Usage = @"Usage:
  Modeler.exe settings
  Modeler.exe settings NAME=VALUE ...   (ProjectFolder, CreatorField, CreateDateField, EditorField,
                                         EditDateField, ShowReportOnlyFields, ExportRequiredFields)
  Modeler.exe projects
  Modeler.exe save-project NAME CONNECTION OWNER
  Modeler.exe delete-project NAME
  Modeler.exe processors
  Modeler.exe run NAME PROCESSOR [--mode MODE] [--spreadsheet FILE] [--secondary NAME]
                                 [--modelnames FILE] [--arcfm]
  MODE is one of: " + "Output, CompareDBtoSS, CompareDBtoDB, UpdateDBFromSS, UpdateDBFromDB";

        /// <summary>
        /// Each name must be a public property of GDMSettings, because ShowSettings and
        /// ChangeSettings look these up by reflection; the list also limits which settings the
        /// command line may change.
        /// </summary>
        private static readonly string[] SettingNames = { "ProjectFolder", "CreatorField", "CreateDateField", "EditorField", "EditDateField", "ShowReportOnlyFields", "ExportRequiredFields" };

        public static int Main(string[] args)
        {
            try
            {
                // No arguments gives "", which matches no case, so control leaves the switch and
                // the usage text is printed with exit code 2.
                switch (args.Length == 0 ? "" : args[0])
                {
                    case "settings": return args.Length == 1 ? ShowSettings() : ChangeSettings(args.Skip(1));
                    case "projects": return ListProjects();
                    // The when guards send a wrong argument count out of the switch to the usage
                    // text instead of into the method.
                    case "save-project" when args.Length == 4: return SaveProject(args[1], args[2], args[3]);
                    case "delete-project" when args.Length == 2: return DeleteProject(args[1]);
                    case "processors": return ListProcessors();
                    // Run needs at least a project name and a processor name; everything after
                    // them is passed on as options.
                    case "run" when args.Length >= 3: return Run(args[1], args[2], args.Skip(3).ToArray());
                }
            }
            catch (UsageException ex)
            {
                // Only the message is shown; the usage text is printed after the catch, and the
                // exit code is 2.
                Console.Error.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                // An unexpected exception is written in full, then as a short error line, and
                // gives exit code 1 rather than 2.
                Console.Error.WriteLine(ex);
                return Fail("error: " + ex.Message);
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        private class UsageException : Exception
        {
            public UsageException(string message) : base(message) { }
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        private static int ShowSettings()
        {
            GDMSettings settings = GDMSettings.CurrentInstance;
            foreach (var name in SettingNames)
                Console.WriteLine(name + "=" + typeof(GDMSettings).GetProperty(name).GetValue(settings, null));
            // The null-conditional leaves the value empty when settings.xml has no license
            // element.
            Console.WriteLine("License level (settings.xml)=" + settings.License?.Level);
            foreach (var extension in settings.Extensions ?? new List<Extension>())
                Console.WriteLine("Extension (settings.xml)=" + extension.DLLPath);
            // Either database section may be absent; only those that are present are printed.
            RDBMS oracle = settings.RDBMSSettings?.OracleSettings, sqlServer = settings.RDBMSSettings?.SqlServerSettings;
            if (oracle != null) Console.WriteLine("Oracle (settings.xml)=sdeowner " + oracle.SDEOwner + ", database " + oracle.SDEDatabase);
            if (sqlServer != null) Console.WriteLine("SQL Server (settings.xml)=sdeowner " + sqlServer.SDEOwner + ", database " + sqlServer.SDEDatabase);
            return 0;
        }

        private static int ChangeSettings(IEnumerable<string> assignments)
        {
            GDMSettings settings = GDMSettings.CurrentInstance;
            foreach (var assignment in assignments)
            {
                // The text is split at the first equals sign only, so "ProjectFolder=C:\a=b" sets
                // ProjectFolder to "C:\a=b".
                int split = assignment.IndexOf('=');
                string name = split < 0 ? assignment : assignment.Substring(0, split);
                // A missing equals sign or an unknown name is a usage error; as Save comes after
                // the loop, nothing is saved when any assignment fails.
                if (split < 0 || !SettingNames.Contains(name))
                    throw new UsageException("Not a setting: " + assignment);
                PropertyInfo property = typeof(GDMSettings).GetProperty(name);
                string value = assignment.Substring(split + 1);
                // bool.TryParse ignores case, so "True" and "false" both work, while "1" or "yes"
                // is refused.
                if (property.PropertyType == typeof(bool))
                {
                    if (!bool.TryParse(value, out bool flag))
                        throw new UsageException(name + " takes true or false");
                    property.SetValue(settings, flag, null);
                }
                else
                    property.SetValue(settings, value, null);
            }
            settings.Save();
            // Prints the saved settings so the user sees what took effect.
            return ShowSettings();
        }

        private static GDMProject FindProject(string name)
        {
            // Names match without regard to case and the first match wins, so "Main" and "main"
            // are the same project.
            return GDMProject.Projects.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static int ListProjects()
        {
            foreach (var project in GDMProject.Projects)
            {
                Console.WriteLine(project.Name);
                Console.WriteLine("  Connection: " + project.DatabaseConnectionPath);
                Console.WriteLine("  Owner: " + project.Owner);
                // Multi-line project information is split on the platform newline so that each
                // line gets the same two-space indent.
                foreach (var line in project.GetProjectInformation().Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                    Console.WriteLine("  " + line);
            }
            return 0;
        }

        private static int SaveProject(string name, string connection, string owner)
        {
            if (!GDBUtils.ValidWorkspacePath(connection))
                return Fail("Not a geodatabase (.gdb folder, .mdb or .sde file that exists): " + connection);
            // Saving under an existing name, in any case, overwrites that project, and its name
            // takes the case given now.
            GDMProject project = FindProject(name) ?? new GDMProject();
            project.Name = name;
            // Connection paths under "Database Connections\" are kept as they are; any other path
            // is made absolute against the current folder, so "data\a.gdb" run from C:\work
            // becomes C:\work\data\a.gdb.
            project.DatabaseConnectionPath = connection.StartsWith(@"Database Connections\") ? connection : Path.GetFullPath(connection);
            project.Owner = owner;
            project.Save();
            Console.WriteLine("Saved project " + name + ": " + project.GetProjectInformation());
            return 0;
        }

        private static int DeleteProject(string name)
        {
            GDMProject project = FindProject(name);
            if (project == null)
                return Fail("No project named " + name);
            project.Delete();
            Console.WriteLine("Deleted project " + name);
            return 0;
        }

        /// <summary>
        /// Every non-abstract processor class of the core assembly and of the extension assemblies
        /// that settings.xml names.
        /// </summary>
        public static IEnumerable<IDAProcessor> GetProcessors(GDMSettings settings)
        {
            // The core assembly always comes first; each extension DLL is loaded from its path,
            // and a missing file makes Assembly.LoadFrom throw.
            var assemblies = new List<Assembly> { typeof(IDAProcessor).Assembly };
            foreach (var extension in settings.Extensions ?? new List<Extension>())
                assemblies.Add(Assembly.LoadFrom(extension.DLLPath));
            // The query runs lazily, so every enumeration loads the extensions and creates new
            // instances again. Passing true to CreateInstance lets it use a non-public
            // parameterless constructor; each processor class needs one.
            return assemblies.SelectMany(w => w.GetTypes())
                .Where(w => typeof(IDAProcessor).IsAssignableFrom(w) && w.IsClass && !w.IsAbstract)
                .Select(w => (IDAProcessor)Activator.CreateInstance(w, true))
                .OrderBy(w => w.DisplayPriority).ThenBy(w => w.Name);
        }

        private static int ListProcessors()
        {
            foreach (var processor in GetProcessors(GDMSettings.CurrentInstance))
            {
                // The ArcFM line below: a processor that requires ArcFM shows "required" even if
                // it also uses it.
                var modes = new List<string>();
                if (processor.SupportsBaseline) modes.Add("Output");
                if (processor.SupportsSSCompare) modes.Add("CompareDBtoSS, UpdateDBFromSS");
                if (processor.SupportsDBCompare) modes.Add("CompareDBtoDB, UpdateDBFromDB");
                Console.WriteLine(processor.Name + (processor is IDAActionProcessor ? " (action)" : ""));
                Console.WriteLine("  " + processor.Description);
                Console.WriteLine("  Modes: " + string.Join(", ", modes.ToArray()));
                Console.WriteLine("  ArcFM: " + (processor.RequiresArcFM ? "required" : processor.UsesArcFM ? "used when --arcfm is given" : "not used"));
            }
            return 0;
        }

        /// <summary>
        /// The default arm covers CompareDBtoDB and UpdateDBFromDB; Run has already refused values
        /// that are not defined.
        /// </summary>
        private static bool SupportsMode(IDAProcessor processor, ApplicationMode mode)
        {
            switch (mode)
            {
                case ApplicationMode.Output: return processor.SupportsBaseline;
                case ApplicationMode.CompareDBtoSS:
                case ApplicationMode.UpdateDBFromSS: return processor.SupportsSSCompare;
                default: return processor.SupportsDBCompare;
            }
        }

        private static int Run(string projectName, string processorName, string[] options)
        {
            string modeName = "Output", spreadsheet = null, secondaryName = null, modelNames = null;
            bool arcfm = false;
            // --arcfm is the only flag; every other option takes the next argument as its value,
            // so "--mode X --arcfm" has i at 0, 2 and 3. A repeated option keeps its last value.
            for (int i = 0; i < options.Length; i++)
            {
                string option = options[i];
                if (option == "--arcfm") { arcfm = true; continue; }
                if (i + 1 >= options.Length) throw new UsageException("Missing value for " + option);
                string value = options[++i];
                switch (option)
                {
                    case "--mode": modeName = value; break;
                    // The spreadsheet path is made absolute here, while the model-names path is
                    // resolved when it is read.
                    case "--spreadsheet": spreadsheet = Path.GetFullPath(value); break;
                    case "--secondary": secondaryName = value; break;
                    case "--modelnames": modelNames = value; break;
                    default: throw new UsageException("Unknown option " + option);
                }
            }
            // TryParse matches case and accepts numbers such as "42" even when no member has that
            // value, so IsDefined is needed to refuse those.
            if (!Enum.TryParse(modeName, out ApplicationMode mode) || !Enum.IsDefined(typeof(ApplicationMode), mode))
                throw new UsageException("Unknown mode " + modeName);
            bool ssMode = mode == ApplicationMode.CompareDBtoSS || mode == ApplicationMode.UpdateDBFromSS;
            bool dbMode = mode == ApplicationMode.CompareDBtoDB || mode == ApplicationMode.UpdateDBFromDB;
            if (ssMode && spreadsheet == null) throw new UsageException(mode + " needs --spreadsheet FILE");
            // Outside the database modes --secondary is ignored, and the secondary project is not
            // looked up.
            if (dbMode && secondaryName == null) throw new UsageException(mode + " needs --secondary NAME");

            GDMSettings settings = GDMSettings.CurrentInstance;
            GDMProject project = FindProject(projectName);
            if (project == null) return Fail("No project named " + projectName);
            GDMProject secondary = null;
            if (dbMode && (secondary = FindProject(secondaryName)) == null) return Fail("No project named " + secondaryName);

            // Unlike project names, the processor name has to match exactly, case included.
            IDAProcessor processor = GetProcessors(settings).FirstOrDefault(w => w.Name == processorName);
            if (processor == null) return Fail("No processor named " + processorName + "; see Modeler.exe processors");
            // All checks that need no database run before the license is read or any workspace
            // opened.
            if (!SupportsMode(processor, mode)) return Fail(processorName + " does not run in mode " + mode);
            if (processor.RequiresArcFM && !arcfm) return Fail(processorName + " requires ArcFM (--arcfm)");

            // The level text from settings.xml must name a member of esriLicenseProductCode; a
            // missing license gives null, which fails the parse.
            if (!Enum.TryParse(settings.License?.Level, out esriLicenseProductCode licence))
                return Fail("settings.xml names no known license level: " + settings.License?.Level);
            ILogger logger = new ConsoleLogger();
            var environment = new GDMEnvironment(arcfm, licence, settings)
            {
                Logger = logger,
                Mode = mode,
                Spreadsheet = spreadsheet,
                SecondaryDB = secondary
            };
            // The shared environment and project are set before any reading, and they stay set for
            // the rest of the process.
            GDMApp.Environment = environment;
            GDMApp.CurrentProject = project;
            // Does nothing if the folder already exists; processors write their files into it.
            Directory.CreateDirectory(project.OutputFolder);

            try
            {
                DBRep db = new DBRep();
                // The primary database is read with true and gives the workspace that the
                // model-name reader needs next.
                GDBReader.ReadGDB(db, logger, project.DatabaseConnection, project.Owner, true, out IWorkspace ws, arcfm);
                // Model names from a file are read only without ArcFM.
                if (!arcfm && modelNames != null)
                    ModelNameReader.Process(ws, ref db, true, Path.GetFullPath(modelNames));

                if (ssMode)
                {
                    // The data changes go in first, then the domain changes from the two sheet
                    // names the export writes, and the domains are propagated last, all into the
                    // same DBRep.
                    DataModsReader.Process(logger, ref db, spreadsheet, arcfm);
                    DataDomainModsReader.Process(logger, ref db, spreadsheet, new SSDomains().SheetName, new SSDomainValues().SheetName);
                    DomainPropogator.Process(db);
                }
                else if (dbMode)
                {
                    // The second database is read into the same DBRep with false, and
                    // ModelFileName then holds the path of that project's connection.
                    GDBReader.ReadGDB(db, logger, secondary.DatabaseConnection, secondary.Owner, false, out IWorkspace secondaryWs, arcfm);
                    db.ModelFileName = secondary.DatabaseConnectionPath;
                }
                // Validation runs once, after every source has been merged.
                db.ValidateObjects();

                ProcessorResult result;
                if (processor is IDAOutputProcessor output)
                {
                    OutputProcessorResult outputResult = output.Process(db, project, environment);
                    result = outputResult.Result;
                    foreach (var file in outputResult.OutputFiles ?? new List<OutputFile>())
                        Console.WriteLine(file.Name + ": " + file.Path);
                }
                else
                {
                    // Any processor that is not an output processor is cast to an action
                    // processor; any other kind of processor would throw here.
                    var action = (IDAActionProcessor)processor;
                    if (action.Confirm)
                    {
                        Console.WriteLine(action.ConfirmMesssage);
                        Console.Write("Continue? (y/n) ");
                        // Only "y", trimmed and in any case, goes on; end of input gives null and
                        // counts as a refusal.
                        if ((Console.ReadLine() ?? "").Trim().ToLower() != "y")
                            return Fail("Cancelled; nothing was changed.");
                    }
                    result = action.Process(db, project, environment);
                }
                // Failure gives exit code 1; any other result counts as finished.
                if (result == ProcessorResult.Failure)
                    return Fail(processorName + " failed");
                Console.WriteLine(processorName + " finished");
                return 0;
            }
            finally
            {
                // This runs on every exit from the try, early Fail returns and exceptions
                // included, but not on the returns before it.
                project.CleanupWorkspace();
            }
        }
    }
}
