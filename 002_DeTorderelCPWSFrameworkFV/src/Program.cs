/*
 * Runs the batch step as an application. Start first initialises the globals and the Common
 * settings. It then asks the loaded CC manager to build task parameters from the command-line
 * arguments and a context, and hands both to the folder manager to fetch a computing-centre reply.
 * Only a successful reply leads to a note file in the SIHOResponse folder, holding the query file
 * name stored on the current folder. A missing manager or a thrown fetch is reported on the
 * console and waits for Enter, while other errors are logged at debug level.
 */
using System;
using Torderel.Framework.ApplicationModel;
using Torderel.Framework.ConfigurationModel;
using Torderel.Framework.WorkItemModel;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.RZ;
using System.IO;
using Torderel.CC.Interfaces;


namespace De.Torderel.CPWS.Framework.FV
{
    internal class Program : Application<WorkItem>
    {
        /// <summary>
        /// Set once in Main before Run, so Instance is null until then.
        /// </summary>
        private static Program _instance;
        public static Program Instance => _instance;

        private RzFolderMgr _rzFldMgr;

        /// <summary>
        /// Kept from Main so Start can pass them to CreateTaskParameter.
        /// </summary>
        private string[] _args;

        [STAThread]
        private static void Main(string[] args)
        {
            _instance = new Program(args);
            _instance.Run();
        }

        public Program(string[] args)
        {
            _args = args;
            ConfigurationProfile = new AppConfigProfile();
            Setup.Name = Common.APP_KEYNAME_DFL;
        }

        /// <summary>
        /// Every early return skips the final "leaving Start" entry, which is written only after a
        /// reply fetch that did not throw, whether or not it succeeded.
        /// </summary>
        protected override void Start()
        {
            try
            {
                // pass our RootWorkItem to our globals object
                Globals.Init(RootWorkItem);

                Common.StartUp();

                try
                {
                    LoggingService.Log(LogLevelEnum.Info, "entering Start");


                    // if we did not load a cc manager, we cannot go on
                    if (Globals.CCManager == null)
                    {
                        // The console read keeps the message visible until Enter is pressed, and
                        // then Start returns.
                        Console.WriteLine("Fehler beim Laden des ICCManagers!");
                        Console.ReadLine();
                        return;
                    }

                    _rzFldMgr = new RzFolderMgr();

                    ICCTaskParameter taskParms = Globals.CCManager.CreateTaskParameter(this._args);
                    ICContext context = Globals.CCManager.CreateContext(taskParms, Common.APP_KEYNAME_DFL, Common.APP_REGISTRY_VER);

                    try
                    {
                        // try to retrieve any response from anywhere
                        Result res = _rzFldMgr.ReceiveRzResponse(Globals.CCManager, context, taskParms);

                        // A failed result without an exception ends quietly here, with no note
                        // file and no console output.
                        if (res.OpSucceeded)
                        {
                            // write to a predefined folder...
                            WriteNotificationFile(Common.DirectoryPaths.SIHOResponseDirectory);
                        }

                    }
                    catch (Exception e1)
                    {
                        // Start returns here, so this error reaches neither the log nor the outer
                        // catch.
                        Console.WriteLine("Fehler beim Empfang der RZ Antwort-Daten!" + e1.Message);
                        Console.ReadLine();
                        return;
                    }

                }
                catch (Exception e)
                {
                    LoggingService.Log(LogLevelEnum.Debug, "Start failed : " + e.Message);
                    return;
                }

                LoggingService.Log(LogLevelEnum.Info, "leaving Start");
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Debug, e.Message + "Fehler beim Start der Anwendung");
            }
        }

        /// <summary>
        /// The name is "receive_" plus the current local time as yyyyMMdd_HHmmss with a ".cpws"
        /// extension, joined to dir with a backslash, and the file gets a single line.
        /// </summary>
        private void WriteNotificationFile(string dir)
        {
            string fqXmlResFileName = dir + "\\receive_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".cpws";

            using (FileStream strmCpws = new FileStream(fqXmlResFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                using (StreamWriter strWrtr = new StreamWriter(strmCpws))
                {
                    // When the current folder has no FQXMLREQFILENAME property, an error line is
                    // written instead. The return still disposes the writer, so that line reaches
                    // the file.
                    if (!_rzFldMgr.CurrentRzFolder.CustomProperties.ContainsKey("FQXMLREQFILENAME"))
                    {
                        strWrtr.WriteLine("ERROR - could not determine query xml file");
                        return;
                    }

                    strWrtr.WriteLine(_rzFldMgr.CurrentRzFolder.CustomProperties["FQXMLREQFILENAME"]);
                }
            }
        }
    }
}
