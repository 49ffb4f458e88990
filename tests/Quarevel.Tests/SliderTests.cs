using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using Quarevel.Misc;
using ZaltaNix;

namespace Quarevel.Tests
{
	/// <summary>
	/// The sliders of the tone mapping and exposure fusion panels, driven as a user drives them.
	/// </summary>
	public class SliderTests
	{
		/// <summary>
		/// A SliderControl whose knob the test drags and which is asked which keys it takes.
		/// </summary>
		class DraggedSlider : SliderControl
		{
			public void Drag(Point from, int toX)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, from.Y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, from.Y, 0));
			}

			public bool TakesKey(Keys keyData)
			{
				return IsInputKey(keyData);
			}
		}

		/// <summary>
		/// Dragging the knob to the end of a 0 to 100 slider gives 100 (not a 0..1 fraction), and
		/// Changed once on release.
		/// </summary>
		[Fact]
		public void DraggingTheKnobGivesAValueOfTheRangeAndChangedOnRelease()
		{
			DraggedSlider slider = new DraggedSlider();
			slider.Size = new Size(200, 20);
			slider.MinValue = 0;
			slider.MaxValue = 100;
			slider.SmallValue = 1;
			slider.BigValue = 10;
			slider.InitSlider();
			float changed = -1;
			int changes = 0;
			slider.SliderValueChanged += delegate(object obj, SliderArgs args) { changes++; changed = slider.CurrentValue; };

			Rectangle knob = (Rectangle)typeof(SliderControl).GetField("rectCursor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slider);
			slider.Drag(new Point(knob.X + knob.Width / 2, knob.Y + knob.Height / 2), slider.Width);

			Assert.Equal(100f, slider.CurrentValue);
			Assert.Equal(1, changes);
			Assert.Equal(100f, changed);
		}

		/// <summary>
		/// A KSlider, as on the tone mapping and exposure fusion panels, asked which keys it takes.
		/// </summary>
		class KeyedSlider : KSlider
		{
			public bool TakesKey(Keys keyData)
			{
				return IsInputKey(keyData);
			}
		}

		/// <summary>
		/// Shift with an arrow key (the big step) goes to a focused slider, as the arrow alone does,
		/// and not to the dialog's navigation.
		/// </summary>
		[Fact]
		public void ShiftWithAnArrowGoesToTheSlider()
		{
			KeyedSlider slider = new KeyedSlider();
			DraggedSlider plain = new DraggedSlider();
			foreach (Keys arrow in new Keys[] { Keys.Right, Keys.Left })
			{
				Assert.True(slider.TakesKey(arrow | Keys.Shift), arrow.ToString());
				Assert.True(plain.TakesKey(arrow | Keys.Shift), arrow.ToString());
			}
		}
	}
}
