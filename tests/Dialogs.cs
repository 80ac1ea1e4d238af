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
		/// dialog gets its answer as the file name and then "Open" or "Save", or "Cancel". Returns
		/// each box's caption and each file dialog's suggested file name, in order.
		/// </summary>
		public static List<string> Answer(Action body, params string[] answers)
		{
			var seen = new List<string>();
			var queue = new Queue<string>(answers);
			Exception error = null;
			var thread = new Thread(() =>
			{
				var timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += (sender, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Main) && f.Visible && f.DialogResult == DialogResult.None);
					if (box == null)
					{
						return;
					}
					List<Control> controls = Controls(box);
					ComboBox name = controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
					seen.Add(name == null ? box.Text : name.Text);
					string answer = queue.Count > 0 ? queue.Dequeue() : "OK";
					var buttons = controls.OfType<Button>();
					if (name != null && answer != "Cancel")
					{
						name.Text = answer;
						buttons.First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
					}
					else
					{
						buttons.First(b => b.Text == answer).PerformClick();
					}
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
			if (error != null)
			{
				throw new Exception("test body failed", error);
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
