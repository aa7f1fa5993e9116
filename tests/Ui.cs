using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CFRU_Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the window as Program.Main does, on an STA thread of its own, and finds its controls by name.
/// </summary>
static class Ui {
    public static string SettingsFile => Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "settings.xml");

    // Mono's Windows Forms serves one UI thread a process well: every window of the tests runs
    // on this one, which takes the bodies of Run in turn.
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Ui() {
        Thread thread = new Thread(() => {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (Action action in work.GetConsumingEnumerable()) action();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>A new window, with no saved settings unless keepSettings.</summary>
    public static void Run(Action<Form1> body, bool keepSettings = false) {
        if (!keepSettings) File.Delete(SettingsFile);
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim()) {
            work.Add(() => {
                try {
                    using (Form1 form = new Form1()) {
                        form.Show();
                        Application.DoEvents();
                        body(form);
                        form.Close();
                    }
                } catch (Exception e) {
                    error = e;
                } finally {
                    // The window set the tools' callbacks; they go with it.
                    DPE_Tool.DPETool.LogMessage = DPE_Tool.Builder.LogMessage = DPE_Tool.Inserter.LogMessage = null;
                    DPE_Tool.Builder.ProgressUpdate = DPE_Tool.Inserter.ProgressUpdate = null;
                    done.Set();
                }
            });
            done.Wait();
        }
        if (error != null) throw new Exception("UI thread failed", error);
    }

    public static T Find<T>(Form form, string name) where T : Control {
        return (T)form.Controls.Find(name, true)[0];
    }

    public static string Log(Form form) => Find<TextBox>(form, "txtLog").Text;

    /// <summary>Pumps messages until done, as the running program would.</summary>
    public static void WaitFor(Func<bool> done, Func<string> state = null) {
        DateTime end = DateTime.Now.AddSeconds(120);
        while (!done()) {
            Assert.True(DateTime.Now < end, "timed out; " + state?.Invoke());
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>Acts on the next dialog that opens over the window.</summary>
    public static void WhenDialogOpens(Action<Form> act) {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (sender, e) => {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => !(form is Form1));
            if (dialog == null) return;
            timer.Dispose();
            act(dialog);
        };
        timer.Start();
    }

    public static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

    /// <summary>Clicks and waits until the log has the line.</summary>
    public static void ClickAndWait(Form form, string button, string logLine) {
        Click(form, button);
        WaitFor(() => Log(form).Contains(logLine), () => "log:\n" + Log(form));
    }
}
