/*
 * Tests of the computing-centre jobs: which backups the RZ holds for an advisor (SIIN dialog).
 */
using System.Linq;
using De.Torderel.CPWS.Framework.Utils;
using LugSicherungLib.LowLevelDialog;
using LugSicherungLib.SIIN;
using Xunit;

namespace LuG2LODAS.Tests
{
    /// <summary>
    /// Tests the SIIN dialog, which asks the computing centre which LuG backups it holds for an
    /// advisor. SiinParams builds the descriptors the main form uses, and
    /// LugSicherungInfoDialogDriver fetches the result XML, which is deserialized and checked.
    /// Advisor 1234567 must get two clients, and 7654321 none.
    /// </summary>
    public class RzTests : System.IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>The dialog parameters as the main form builds them for "RZ Status abrufen".</summary>
        internal static DialogParams SiinParams(int berater)
        {
            // Only the advisor number varies between the calls; the application, gate and
            // command-code descriptors stay the same.
            return new DialogParams
            {
                ClientAppDescriptor = new ClientAppDescriptor { AppName = "LuG2LODAS", AppVersion = Torderel.Custom.Pws.LuG2LODAS.Common.AppVersion, ComponentId = "P0000130" },
                HostProgramDescriptor = new HostProgramDescriptor { GateName = "LONE", GateVersion = "0100A", HostProgram = "SIIN" },
                OrderDescriptor = new OrderDescriptor { BeraterNr = berater, CommandCodeString = "I10.F.I13.PAK00465.I30.LOCN.", TechnicalDescription = new byte[0] }
            };
        }

        [Fact]
        public void SiinDialogListsTheBackupsTheCentreHoldsForTheAdvisor()
        {
            var driver = new LugSicherungInfoDialogDriver(Globals.RootWorkItem, SiinParams(1234567));

            var result = LugSicherungInfoResultXmlDeserializer.Deserialize(driver.FetchSicherungsInformation());

            // The clients are sorted by number so the assertions do not depend on the order the
            // centre returns them in.
            var clients = result.LugSicherungInfoDataCollection.OrderBy(d => d.MandantenNr).ToList();
            Assert.Equal(new[] { "10001", "10002" }, clients.Select(d => d.MandantenNr));
            Assert.Equal("Bäckerei Müller GmbH", clients[0].Mandantenname);
            Assert.Equal("1060", clients[0].LugVersion);
            Assert.Equal(new System.DateTime(2024, 11, 28, 17, 42, 10), clients[0].FullSicherungsdatum);
            Assert.All(clients, d => Assert.Equal("1234567", d.BeraterNr));
        }

        [Fact]
        public void SiinDialogForAnAdvisorWithoutBackupsListsNone()
        {
            var driver = new LugSicherungInfoDialogDriver(Globals.RootWorkItem, SiinParams(7654321));

            var result = LugSicherungInfoResultXmlDeserializer.Deserialize(driver.FetchSicherungsInformation());

            Assert.Empty(result.LugSicherungInfoDataCollection);
        }
    }
}
