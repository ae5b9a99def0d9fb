using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one thing at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests do as the user would: find a window's controls, answer a modal dialog.
/// </summary>
static class UserActions
{
	public static IEnumerable<Control> All(Control c)
	{
		foreach (Control k in c.Controls)
		{
			yield return k;
			foreach (Control x in All(k))
				yield return x;
		}
	}

	public static T Ctl<T>(Control f, string name) where T : Control => All(f).OfType<T>().First(c => c.Name == name);

	public static Button Btn(Control f, string text) => All(f).OfType<Button>().First(b => b.Text == text);

	// Answers the next modal dialog from inside its modal loop, as the user would.
	public static IDisposable Answer(Action<Form> act)
	{
		var t = new Timer { Interval = 50 };
		t.Tick += (s, e) =>
		{
			Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
			if (f == null)
				return;
			t.Stop();
			act(f);
		};
		t.Start();
		return t;
	}
}
