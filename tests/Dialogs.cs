using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace pclpvscfg.Tests
{
	static class Dialogs
	{
		/// <summary>
		/// Runs body on a thread of its own and answers each modal box or file dialog that it opens,
		/// in turn: a box gets the button named by its answer ("OK" when none are left), a file
		/// dialog gets its answer as the file name and then "Open" or "Save", or "Cancel" (also
		/// when none are left). Returns each box's caption and each file dialog's suggested file
		/// name, in order.
		/// </summary>
		public static List<string> Answer(Action body, params string[] answers)
		{
			var seen = new List<string>();
			var queue = new Queue<string>(answers);
			// A file dialog's form is shown again by the next ShowDialog, so it counts as answered only until it hides
			var answered = new HashSet<Form>();
			Exception error = null;
			string mismatch = null;
			var thread = new Thread(() =>
			{
				var timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += (sender, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is Main) && f.Visible && (mismatch != null || !answered.Contains(f)));
					if (box == null)
					{
						return;
					}
					answered.Add(box);
					box.VisibleChanged += (s, e2) => answered.Remove(box);
					List<Control> controls = Controls(box);
					ComboBox name = controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
					string answer = queue.Count > 0 ? queue.Dequeue() : (name == null ? "OK" : "Cancel");
					var buttons = controls.OfType<Button>();
					Button button = name != null && answer != "Cancel" ? buttons.FirstOrDefault(b => b.Text == "Open" || b.Text == "Save") : buttons.FirstOrDefault(b => b.Text == answer);
					if (mismatch != null || button == null)
					{
						// An answer that fits no button fails the test, and every box from then on is closed so that the run ends
						mismatch = mismatch ?? "no '" + answer + "' for '" + box.Text + "'";
						box.Close();
						return;
					}
					seen.Add(name == null ? box.Text : name.Text);
					if (name != null && answer != "Cancel")
					{
						name.Text = answer;
					}
					// Clicked after this tick, since a box that the click opens must get ticks of its own
					box.BeginInvoke((Action)button.PerformClick);
				};
				timer.Start();
				try
				{
					body();
				}
				catch (Exception ex)
				{
					error = ex;
				}
				timer.Dispose();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null || mismatch != null)
			{
				throw new Exception("test body failed: " + mismatch, error);
			}
			return seen;
		}

		static List<Control> Controls(Control parent)
		{
			var all = new List<Control>();
			foreach (Control c in parent.Controls)
			{
				all.Add(c);
				all.AddRange(Controls(c));
			}
			return all;
		}

		/// <summary>
		/// Reads a private field of main, or calls a private method of it.
		/// </summary>
		public static T Field<T>(Main main, string name)
		{
			return (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
		}

		public static void Call(Main main, string name, params object[] args)
		{
			typeof(Main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, args);
		}
	}
}
