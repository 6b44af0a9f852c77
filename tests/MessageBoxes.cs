/*
 * Answers message boxes for a test: a background thread checks the open forms every 50 ms, picks
 * those of the private message box form type, records each one's text and clicks the button whose
 * text, without the & marker, equals the DialogResult name. Dispose stops the loop and waits for
 * the thread to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace BriroVan.Tests
{
    /// <summary>
    /// While open, presses the given button of every message box that Mono's WinForms shows in this
    /// process, on whichever thread it runs, and keeps each box's text in Texts.
    /// </summary>
    internal sealed class MessageBoxes : IDisposable
    {
        private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<string> _texts = new List<string>();
        private readonly Thread _thread;
        private volatile bool _open = true;

        private MessageBoxes(DialogResult answer)
        {
            _thread = new Thread(() =>
            {
                // Boxes stay in OpenForms across polls, so this set makes each one be recorded and
                // clicked only once.
                var answered = new HashSet<Form>();
                while (_open)
                {
                    Thread.Sleep(50);
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (box.GetType() != MessageText.DeclaringType || !box.IsHandleCreated || !answered.Add(box)) continue;
                        lock (_texts) _texts.Add((string)MessageText.GetValue(box));
                        // BeginInvoke runs the click on the thread that owns the box, which is why
                        // its handle must exist first.
                        box.BeginInvoke(new MethodInvoker(() => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer.ToString()).PerformClick()));
                    }
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public static MessageBoxes Answer(DialogResult answer)
        {
            return new MessageBoxes(answer);
        }

        public string[] Texts
        {
            get { lock (_texts) return _texts.ToArray(); }
        }

        public void Dispose()
        {
            _open = false;
            _thread.Join();
        }
    }
}
