using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using ELLATRO.CANopenFirmwareDownloader.AppMain;
using Xunit;

// One simulated bus stands behind the stand-in libraries, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELLATRO.CANopenFirmwareDownloader.Tests
{
    /// <summary>
    /// Drives MainForm's private handlers and controls through reflection, and answers the
    /// message boxes they show.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, Members).Invoke(target, args);
        }

        public static void Click(MainForm form, string handler)
        {
            Call(form, handler, null, EventArgs.Empty);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Members).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Members).SetValue(target, value);
        }

        /// <summary>
        /// Runs the action, closing each message box it shows, and returns their texts. A file
        /// dialog that it shows is given fileName and its Open button is pressed.
        /// </summary>
        public static List<string> Answering(Action action, string fileName = null)
        {
            List<string> texts = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 20;
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        FieldInfo text = box.GetType().GetField("msgbox_text", Members);
                        if (text == null && fileName != null)
                        {
                            AllControls(box).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                            AllControls(box).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                            continue;
                        }
                        texts.Add(text == null ? box.Text : (string)text.GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        /// <summary>
        /// Runs a test body on a thread of its own, as MainForm ends its thread's message loop
        /// when it closes (Application.ExitThread).
        /// </summary>
        public static void OnOwnThread(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(120000))
            {
                throw new TimeoutException("The test body did not end; a dialog may be waiting.");
            }
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>
        /// Shows the main window as Program.Main does, which runs MainForm_Load.
        /// </summary>
        public static MainForm ShowMainForm()
        {
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Chooses the adapter (0 Kvaser, 1 PEAK, 2 ZLG) and the bit rate (0 1000K ... 7 10K) and
        /// presses Open, which scans the bus.
        /// </summary>
        public static MainForm OpenAdapter(int adapter, int bitRate, List<string> messages)
        {
            MainForm form = ShowMainForm();
            Get<ComboBox>(form, "cmbDeviceList").SelectedIndex = adapter;
            Get<ComboBox>(form, "cmbBitRate").SelectedIndex = bitRate;
            messages.AddRange(Answering(() => Click(form, "btnOpenCan_Click")));
            return form;
        }

        public static List<string> Rows(MainForm form)
        {
            return Get<ListView>(form, "lvwDevice").Items.Cast<ListViewItem>()
                .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
                .ToList();
        }
    }
}
