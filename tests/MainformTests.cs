/*
 * Drives the updater's Mainform end to end. Each test writes a local versions.xml and a host
 * folder of remote versions and zip archives, which the stub HTTP server serves. The window runs
 * on one shared STA thread and is scripted by timer-driven steps that click buttons, answer
 * dialogs by recording their captions in Boxes, or wait for the completed label. Tests then check
 * label texts, extracted files and versions.xml. Prepare must run before Run, since it resets the
 * files and Boxes that the assertions read; the static state is shared, so two tests running at
 * once would clash.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using updater_x264gui;
using Xunit;

// Run from the test exe's folder (Application.StartupPath), with http_proxy pointing at the update host stand-in.
public class MainformTests
{
    static readonly string Host = Path.Combine(Application.StartupPath, "host");
    /// <summary>
    /// The stub maps a request path onto Host, so files here answer paths beginning
    /// /programs/x264Gui_updates/.
    /// </summary>
    static readonly string Updates = Path.Combine(Host, "programs", "x264Gui_updates");
    static readonly List<string> Boxes = new List<string>();
    /// <summary>
    /// Work for the single UI thread started in the static constructor; each Run queues one action
    /// and blocks until it ends.
    /// </summary>
    static readonly BlockingCollection<Action> Ui = new BlockingCollection<Action>();
    /// <summary>
    /// Set only when the timer itself had to close the Mainform after the last step, meaning the
    /// window outlived every step.
    /// </summary>
    static bool keptOpen;
    const string Local = "x264gui=\"0:1:0\" x264_codecs=\"1:0\"";

    static string Remote(string gui, string codec, string force)
    {
        return "x264gui=\"" + gui + "\" x264_codecs=\"" + codec + "\" force=\"" + force + "\"";
    }

    static MainformTests()
    {
        // The proxy URL's port is the one the stub listens on, so the updater's proxied requests
        // reach it.
        int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
        new Thread(() => UpdateHost.Program.Serve(Host, port)) { IsBackground = true }.Start();
        // Both threads are background threads, so their endless loops don't keep the test process
        // alive.
        Thread ui = new Thread(() => { foreach (Action run in Ui.GetConsumingEnumerable()) run(); }) { IsBackground = true };
        // Windows Forms windows need a single-threaded apartment.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
    }

    // Writes the local versions.xml (none when local is null) and the host's folder, and removes an earlier update.
    static void Prepare(string local, string remote)
    {
        // Paths are relative to the current directory, where the tests expect gui.txt, codec/ and
        // versions.xml.
        File.Delete("gui.txt");
        File.Delete("versions.xml");
        if (Directory.Exists("codec")) Directory.Delete("codec", true);
        if (local != null) File.WriteAllText("versions.xml", "<root><local " + local + " /></root>");
        if (Directory.Exists(Host)) Directory.Delete(Host, true);
        Directory.CreateDirectory(Updates);
        // With remote null the host has no versions.xml, so the stub answers 404.
        if (remote != null) File.WriteAllText(Path.Combine(Updates, "versions.xml"), "<root><remote " + remote + " /></root>");
        foreach (string name in new[] { "x264Gui", "x264_codecs" })
            using (ZipFile zip = new ZipFile())
            {
                // Each archive holds one text file whose content, such as "new x264Gui", shows
                // which archive was installed.
                zip.AddEntry(name == "x264Gui" ? "gui.txt" : "codec.txt", "new " + name);
                zip.Save(Path.Combine(Updates, name + ".zip"));
            }
        Boxes.Clear();
    }

    // Runs a Mainform as Program.Main does, always on the same thread: Mono marshals WebClient's events to the first
    // thread that ran a window. A timer hands the topmost form to each step until it returns true, then closes the
    // window if it is still open. Gives the window's controls.
    static Dictionary<string, Control> Run(params Func<Form, bool>[] steps)
    {
        Dictionary<string, Control> controls = new Dictionary<string, Control>();
        keptOpen = false;
        ManualResetEvent ended = new ManualResetEvent(false);
        Ui.Add(() =>
        {
            Mainform form = null;
            int next = 0;
            // A Forms timer ticks on this thread's message loop, so steps run between window
            // messages and may touch forms directly.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last opened form is the topmost: a dialog while one is shown, otherwise the
                // Mainform.
                Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                // A step returning false is retried on the next tick, 50 ms later; Answer waits
                // this way until a dialog appears.
                if (next < steps.Length && steps[next](top)) next++;
                else if (next == steps.Length && top == form) { keptOpen = true; form.Close(); }
            };
            timer.Start();
            form = new Mainform();
            // Controls are collected by Name before the loop starts, so tests can read them after
            // the window has closed.
            foreach (Control c in form.Controls) controls[c.Name] = c;
            Application.Run(form);
            timer.Dispose();
            ended.Set();
        });
        // Fails the test if the window is still open after 30 seconds.
        Assert.True(ended.WaitOne(30000), "the window did not close");
        return controls;
    }

    static Func<Form, bool> Click(params string[] buttons)
    {
        return f =>
        {
            // BeginInvoke posts each click to run after the tick handler returns, in the order
            // given.
            foreach (string name in buttons) f.BeginInvoke((Action)((Button)f.Controls[name]).PerformClick);
            return true;
        };
    }

    static Func<Form, bool> Answer(DialogResult result)
    {
        return f =>
        {
            // Waits while no dialog is on top; relies on message boxes being listed in
            // Application.OpenForms.
            if (f is Mainform) return false;
            Boxes.Add(f.Text);
            // Setting DialogResult closes the modal dialog and is the value its caller receives.
            f.DialogResult = result;
            return true;
        };
    }

    static bool Completed(Form f)
    {
        // Reads the first opened form, the Mainform, rather than f, so it works while a dialog is
        // on top.
        return Application.OpenForms[0].Controls["updatesAvail"].Text == "Update completed!";
    }

    /// <summary>
    /// The 0:10:0 case needs per-number comparison: as plain strings "0:10:0" sorts before "0:1:0"
    /// because '0' precedes ':'. With force="true", equal versions still report a new GUI.
    /// </summary>
    [Theory]
    [InlineData("0:2:0", "2:0", "false", "There are new updates available (GUI v0.2.0 and codec rev 2 v0).")]
    [InlineData("0:1:3", "1:0", "false", "There is a new GUI version available ( 0.1.3 ).")]
    [InlineData("0:10:0", "1:0", "false", "There is a new GUI version available ( 0.10.0 ).")]
    [InlineData("0:1:0", "1:4", "false", "There is a new codec revision available ( 1 v4).")]
    [InlineData("0:1:0", "1:0", "true", "There is a new GUI version available ( 0.1.0 ).")]
    [InlineData("0:1:0", "1:0", "false", "There are no updates available.")]
    public void CheckAtStartSaysWhatIsNew(string gui, string codec, string force, string expected)
    {
        Prepare(Local, Remote(gui, codec, force));
        // With no steps, the first tick that finds the Mainform on top closes it, so the texts
        // checked are those set by then.
        Dictionary<string, Control> form = Run();
        bool none = expected == "There are no updates available.";
        Assert.Equal(expected, form["updatesAvail"].Text);
        Assert.Equal(none ? Color.Green : Color.Red, form["updatesAvail"].ForeColor);
        Assert.Equal(none ? "Force update!" : "Start update!", form["startUpdateButton"].Text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CheckAtStartWarnsWithoutEitherVersionsFile(bool localMissing)
    {
        // Exactly one of the two versions files exists; either way one Warning box is expected.
        Prepare(localMissing ? null : Local, localMissing ? Remote("0:2:0", "2:0", "false") : null);
        Run(Answer(DialogResult.OK));
        Assert.Equal(new[] { "Warning" }, Boxes);
    }

    [Fact]
    public void StartUpdateInstallsBothArchivesAndRecordsTheVersions()
    {
        Prepare(Local, Remote("0:12:1", "2:3", "false"));
        // The second step waits for "Update completed!"; the timer then closes the window.
        Dictionary<string, Control> form = Run(Click("startUpdateButton"), Completed);
        Assert.Equal("new x264Gui", File.ReadAllText("gui.txt"));
        Assert.Equal("new x264_codecs", File.ReadAllText(Path.Combine("codec", "codec.txt")));
        Assert.False(Directory.Exists("temp"));
        Assert.Contains("<local x264gui=\"0:12:1\" x264_codecs=\"2:3\" />", File.ReadAllText("versions.xml"));
        Assert.True(form["startUpdateButton"].Enabled);
        Assert.Empty(Boxes);
    }

    [Theory]
    [InlineData("x264Gui.zip")]
    [InlineData("x264_codecs.zip")]
    public void StartUpdateStopsWhenADownloadFails(string missing)
    {
        Prepare(Local, Remote("0:2:1", "2:3", "false"));
        // The stub answers the removed archive with 404; either way nothing is extracted and
        // versions.xml keeps the local versions.
        File.Delete(Path.Combine(Updates, missing));
        Dictionary<string, Control> form = Run(Click("startUpdateButton"), Answer(DialogResult.OK));
        Assert.Equal(new[] { "Warning" }, Boxes);
        Assert.False(File.Exists("gui.txt"));
        Assert.Contains("<local " + Local + " />", File.ReadAllText("versions.xml"));
        Assert.True(form["startUpdateButton"].Enabled);
    }

    [Theory]
    [InlineData(DialogResult.Cancel)]
    [InlineData(DialogResult.OK)]
    public void ForceUpdateAsksFirst(DialogResult answer)
    {
        Prepare(Local, Remote("0:1:0", "1:0", "false"));
        // Equal versions make the button force an update after a "No updates available" box; after
        // Cancel the last step ends at once, after OK it waits for completion.
        Run(Click("startUpdateButton"), Answer(answer), f => answer == DialogResult.Cancel || Completed(f));
        Assert.Equal(new[] { "No updates available" }, Boxes);
        Assert.Equal(answer == DialogResult.OK, File.Exists("gui.txt"));
    }

    [Theory]
    [InlineData(DialogResult.None)]
    [InlineData(DialogResult.Cancel)]
    [InlineData(DialogResult.OK)]
    public void ExitAsksWhileAnUpdateRuns(DialogResult answer)
    {
        Prepare(Local, Remote("0:2:0", "2:0", "false"));
        if (answer == DialogResult.None)
            Run(Click("closeApp"));
        else
            Run(Click("startUpdateButton", "closeApp"), Completed, Answer(answer));
        // Cancel keeps the window open, so the timer closed it; None and OK let it close by
        // itself.
        Assert.Equal(answer == DialogResult.Cancel, keptOpen);
        Assert.Equal(answer == DialogResult.None ? new string[0] : new[] { "Warning!" }, Boxes);
    }
}
