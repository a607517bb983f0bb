/*
 * Abstract application class for this tool that derives from BasicMyApp and adds only a protected
 * constructor forwarding to the base.
 */
using System.Windows.Forms;
using Braranex.SDK;
using Braranex.Aves.RemoteTasks.LegacyTools.Utils;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF;
using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    abstract class MyApp : BasicMyApp
    {
        protected MyApp() : base() { }
        
    }
}
