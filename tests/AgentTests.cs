using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriroVan.Integration.Agent.UI;
using BriroVan.Integration.Agent.UI.Globalization;
using BriroVan.OfficeCommon.Resources.Resources;
using Xunit;
using static BriroVan.Tests.AgentDomain;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Integration Agent's window and tools (issue 5), through Program, MainForm, ConfigForm
    /// and the Agent as the program joins them.
    /// </summary>
    public class AgentTests
    {
        [Fact]
        public void NoArguments_ShowsTheWindowInThePreferredLanguage()
        {
            Run(() =>
            {
                new LocalSettingsManager("BriroVan.Integration.Agent").SetPreferredCulture("fr-FR");
                try
                {
                    Start();
                    MainForm window = Window;
                    Assert.True(TestPrograms.WaitFor(() => Ui(() => window.Visible && Field<NotifyIcon>(window, "notifyIcon")?.Visible == true)));
                    Ui(() =>
                    {
                        Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
                        Assert.Equal(new[] { LocalizedResources.DetailLogs, LocalizedResources.Events, LocalizedResources.FileList },
                            new[] { "lblDetailLogs", "lblEvents", "lblFileList" }.Select(n => Control<Label>(window, n).Text));
                    });
                    Exit();
                }
                finally
                {
                    new LocalSettingsManager("BriroVan.Integration.Agent").SetPreferredCulture("");
                }
            });
        }
    }
}
