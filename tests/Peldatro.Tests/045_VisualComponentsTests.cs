/*
 * Drives the VisualComponents controls from xUnit tests without showing most of them on screen.
 * Small subclasses expose protected mouse and paint handlers, and a reflection helper invokes
 * Control's non-public On* methods on inner child controls. A message-pump loop lets timer work
 * queued to the test thread run. Each test builds its own controls, feeds them clicks, text, key
 * presses, clamp toggles or time ranges, and checks the resulting values, events or thread ids.
 * Tests share no state, and timing tests poll in bounded loops rather than sleeping a fixed time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DigitalClock;
using VideoSource;
using VisualComponents;
using VisualComponents.DialogForms;
using VisualComponents.SettingsItems;
using Xunit;

namespace Peldatro.Tests
{
    public class VisualComponentsTests
    {
        /// <summary>
        /// Subclassing DiscreteScale gives access to its protected mouse handlers. Press sends a
        /// down and an up at the same x as one left click, with y 5 inside the 40 px height.
        /// </summary>
        private class ClickableScale : DiscreteScale
        {
            public void Press(int x)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
            }
        }

        /// <summary>
        /// Every DiscretMarkChanged payload is appended to the caller's list, so tests can compare
        /// the exact sequence of notifications, not just the final value.
        /// </summary>
        private static ClickableScale RateScale(List<string> raised)
        {
            // 110 px wide: the marks sit at x 5, 38, 71 and 105
            var scale = new ClickableScale { ScaleMarks = new[] { "1/4", "1/2", "1", "2" }, Size = new Size(110, 40), ShowValueWhileMove = false };
            scale.DiscretMarkChanged += (s, capture) => raised.Add(capture);
            return scale;
        }

        [Fact]
        public void RateScaleClickSnapsToTheNearestMark()
        {
            var raised = new List<string>();
            var scale = RateScale(raised);

            // x 60 is 11 px from the mark at 71 and 22 px from the one at 38, so it snaps to "1".
            // x 200 lies past the last mark at 105 and is expected to land on "2".
            scale.Press(60);
            scale.Press(200);

            Assert.Equal(new[] { "1", "2" }, raised);
            Assert.Equal("2", scale.Value);
        }

        [Fact]
        public void RateScaleValueNotifiesOnlyRealChangesAndFingerPositionIsSilent()
        {
            var raised = new List<string>();
            var scale = RateScale(raised);

            // Repeating "1" must raise nothing. "16" is not among the marks, and the expected list
            // shows it raises no event either. SetFingerPosition then moves to "1/2" (index 1) and
            // changes Value silently.
            scale.Value = "1";
            scale.Value = "1";
            scale.Value = "16";
            scale.SetFingerPosition("1/2");

            Assert.Equal(new[] { "1" }, raised);
            Assert.Equal(1, scale.SelectedMarkIndex);
            Assert.Equal("1/2", scale.Value);
        }

        [Fact]
        public void TimeScaleSpansTheRecordsAndFindsDataUnderTheFinger()
        {
            var t0 = new DateTime(2020, 5, 1, 10, 0, 0);
            var scale = new TimeScale { Size = new Size(400, 40) };
            scale.CreateControl();
            // The records are passed out of order. The bounds are expected to be the earliest
            // start and the latest end: 40 minutes, or 2,400,000 ms, with no data from minute 10
            // to minute 30.
            scale.Fill(new List<TimeSpanBound> {
                new TimeSpanBound(t0.AddMinutes(30), t0.AddMinutes(40)),
                new TimeSpanBound(t0, t0.AddMinutes(10)) });

            Assert.Equal(t0, scale.LeftTimeBound);
            Assert.Equal(t0.AddMinutes(40), scale.RightTimeBound);
            Assert.Equal(40 * 60 * 1000, scale.DurationMilliseconds);

            // Two pixels left of the data end still falls in the 30 to 40 minute record. Half the
            // finger position is near minute 20, inside the gap. The point at the end is expected
            // to map within a minute of minute 40.
            scale.SetFingerToDataEnd();
            int end = scale.GetFingerPosition();
            Assert.True(scale.CheckIsDataExistFingerPosition(end - 2));
            Assert.False(scale.CheckIsDataExistFingerPosition(end / 2));
            Assert.InRange(scale.GetValueByPoint(end), t0.AddMinutes(39), t0.AddMinutes(41));
        }

        [Fact]
        public void IpBoxTakesFourNumbersAndClearsOnAnythingElse()
        {
            var box = new IPTextBox();
            box.Text = "192.168.1.10";
            Assert.Equal("192.168.1.10", box.Text);

            // A three-part address is rejected with IPFormatException, whose message carries the
            // bad input. The box is expected to fall back to its bare separators.
            var ex = Assert.Throws<IPFormatException>(() => box.Text = "192.168.1");
            Assert.Contains("192.168.1", ex.Message);
            Assert.Equal("...", box.Text);
        }

        [Fact]
        public void PasswordDialogKeepsTheCurrentPasswordUntilBothEntriesMatch()
        {
            using (var form = new ChangePasswordForm("old", "[a-zA-Z0-9\\.]", 15))
            {
                // The test relies on the first two TextBoxes in Controls order being the new entry
                // and its confirmation, and on the form having exactly one Button.
                var boxes = form.Controls.OfType<TextBox>().ToArray();
                var ok = form.Controls.OfType<Button>().Single();
                // Showing the form matters because PerformClick acts only when the button can be
                // selected, which needs it to be visible as well as enabled.
                form.Show();

                // The entries differ by one character, so OK stays disabled, the click does
                // nothing and NewPassword still holds "old".
                boxes[0].Text = "new.pass";
                boxes[1].Text = "new.pas";
                Assert.False(ok.Enabled);
                ok.PerformClick();
                Assert.Equal("old", form.NewPassword);

                boxes[1].Text = "new.pass";
                ok.PerformClick();
                Assert.Equal("new.pass", form.NewPassword);
            }
        }

        [Fact]
        public void PressedButtonSwapsItsImagesAndGivesThemBack()
        {
            // Three distinct bitmaps let Assert.Same tell the images apart by reference.
            Image normal = new Bitmap(2, 2), pressed = new Bitmap(2, 2), over = new Bitmap(2, 2);
            var button = new PressableBitmapButton { ImageNormal = normal, ImagePressed = pressed, ImageMouseOver = over };

            // Setting Pressed twice checks that the repeat does not overwrite the saved originals
            // with the pressed image. Releasing is then expected to restore all three.
            button.Pressed = true;
            button.Pressed = true;
            Assert.Same(pressed, button.ImageNormal);
            Assert.Same(pressed, button.ImageMouseOver);

            button.Pressed = false;
            Assert.Same(normal, button.ImageNormal);
            Assert.Same(pressed, button.ImagePressed);
            Assert.Same(over, button.ImageMouseOver);
        }

        [Fact]
        public void LatchWithNegativeDelayTogglesAndAHandlerCanVetoTheRelease()
        {
            // With a negative delay the test expects the latch to stay until it is switched again.
            var button = new BitmapButtonExState { ClampDelay = -1 };
            var asked = new List<bool>();
            bool veto = true;
            // The first handler records each requested state and cancels releases while veto is
            // set. The throwing second handler is expected not to stop SwitchClamped from
            // completing.
            button.ClampChanging += (s, e) => { asked.Add(e.IsClamped); e.Cancel = !e.IsClamped && veto; };
            button.ClampChanging += (s, e) => { throw new InvalidOperationException(); };

            // Calls in order: the first clamps (true), the second asks for a release that is
            // vetoed (false), and after the veto is cleared the third release goes through
            // (false).
            button.SwitchClamped();
            button.SwitchClamped();
            Assert.True(button.IsClamped);

            veto = false;
            button.SwitchClamped();
            Assert.False(button.IsClamped);
            Assert.Equal(new[] { true, false, false }, asked);
        }

        [Fact]
        public void TimedLatchReleasesItselfAndBlocksClicksMeanwhile()
        {
            // While the 300 ms latch is held, the second SwitchClamped is expected to be ignored.
            // The loop then polls for up to 50 × 100 ms, about 5 s, for the self-release.
            // Interlocked keeps the count right whichever thread raises ClampChanged. Expected
            // changes are the clamp and the release: 2.
            var button = new BitmapButtonExState { ClampDelay = 300 };
            int changes = 0;
            button.ClampChanged += (s, e) => Interlocked.Increment(ref changes);

            button.SwitchClamped();
            button.SwitchClamped();
            Assert.True(button.IsClamped);
            for (int i = 0; i < 50 && button.IsClamped; i++)
                Thread.Sleep(100);

            Assert.False(button.IsClamped);
            Assert.Equal(2, changes);
        }

        /// <summary>
        /// Looks the method up on Control by name and by the exact runtime type of e, so overloads
        /// are told apart. An unknown name yields null and the Invoke call then throws.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private static Control Inner(Control owner, string name)
        {
            // Searches all descendants. Single throws if the name matches no control or more than
            // one.
            return owner.Controls.Find(name, true).Single();
        }

        private static void PumpUntil(Func<bool> done)
        {
            // Up to 250 rounds of DoEvents plus a 20 ms sleep, about 5 s, processing queued
            // messages so timers owned by this thread can fire. It returns quietly on timeout and
            // leaves failure to the caller's asserts.
            for (int i = 0; i < 250 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private class PaintableClock : Clock
        {
            public void PaintOnce()
            {
                // Paints into an off-screen bitmap of the control's size. new Bitmap throws if
                // Width or Height is zero.
                using (var bitmap = new Bitmap(Width, Height))
                using (var g = Graphics.FromImage(bitmap))
                    OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
        }

        private class PressableOsdLabel : OsdStringLabelWithShadow
        {
            public PressableOsdLabel(Rectangle bounds, Color foreColor, Color backColor, ContentAlignment textAlign)
                : base(bounds, foreColor, backColor, textAlign) { }
            public PressableOsdLabel() { }
            public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0)); }
            public void PaintOnce(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }
        }

        private class PressablePanel : TransparentPanel
        {
            public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0)); }
        }

        [Fact]
        public void LoweringTheDelayToZeroWhileLatchedStillReleasesTheButton()
        {
            // Both button kinds are latched for 3 s. Dropping the delay to 0 is expected to
            // release them within 20 × 100 ms, well before the original 3 s.
            var state = new BitmapButtonExState { ClampDelay = 3000 };
            var plain = new BitmapButtonEx { ClampDelay = 3000 };
            state.SwitchClamped();
            plain.SwitchClamped();
            Assert.True(state.IsClamped && plain.IsClamped);

            state.ClampDelay = 0;
            plain.ClampDelay = 0;
            for (int i = 0; i < 20 && (state.IsClamped || plain.IsClamped); i++)
                Thread.Sleep(100);

            Assert.False(state.IsClamped);
            Assert.False(plain.IsClamped);
        }

        [Fact]
        public void TimerWorkOfButtonsAndProgressFormRunsOnTheUiThread()
        {
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            var state = new BitmapButtonExState { ClampDelay = 50 };
            var plain = new BitmapButtonEx { ClampDelay = 50 };
            // CreateControl gives each button a window handle on the test thread before any timer
            // work starts.
            state.CreateControl();
            plain.CreateControl();
            // The last ClampChanging of each button is its release.
            int stateReleasedOn = 0, plainReleasedOn = 0;
            state.ClampChanging += (s, e) => stateReleasedOn = Thread.CurrentThread.ManagedThreadId;
            plain.ClampChanging += (s, e) => plainReleasedOn = Thread.CurrentThread.ManagedThreadId;
            state.SwitchClamped();
            plain.SwitchClamped();
            // Pumping messages here lets the release run. The handlers then hold the thread id of
            // the last ClampChanging, which is the release.
            PumpUntil(() => !state.IsClamped && !plain.IsClamped);
            Assert.Equal(uiThread, stateReleasedOn);
            Assert.Equal(uiThread, plainReleasedOn);

            int polledOn = 0;
            // The callback records its thread, clears Cancel and returns 100. The form is expected
            // to dispose itself afterwards, which PumpUntil waits for.
            var form = new SimpleProgressForm(0, 50, args => { polledOn = Thread.CurrentThread.ManagedThreadId; args.Cancel = false; return 100; });
            form.Show();
            PumpUntil(() => form.IsDisposed);
            Assert.Equal(uiThread, polledOn);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void CollapsedCellWithSeveralFilesDeletesNothingWhereNoButtonIsDrawn()
        {
            // Two files in a 200 px item. The point lies 2 px inside the first file's
            // delete-button rectangle.
            var item = new DataGridViewFileControlCell.CellItem { Width = 200 };
            item.AddFile("C:\\fw\\a.bin", "a.bin", false);
            item.AddFile("C:\\fw\\b.bin", "b.bin", false);
            Rectangle button = item.Files[0].ButtonRectangleLocal;
            Point onButton = new Point(button.X + 2, button.Y + 2);

            // Collapsed, the delete is expected to miss and keep both files. Expanded, it removes
            // a.bin and leaves b.bin.
            Assert.False(item.DeleteFile(onButton));
            Assert.Equal(2, item.Count);

            item.ExpandCollapse(true);
            Assert.True(item.DeleteFile(onButton));
            Assert.Equal(new[] { "C:\\fw\\b.bin" }, item.FirmwareTemplateFiles);
        }

        [Fact]
        public void ClockSwitchedToTimeOnlyAtRunTimeStillPaints()
        {
            // Passes if switching to time-only after construction and then painting throws
            // nothing.
            var clock = new PaintableClock();
            clock.DisplayMode = DisplayMode.OnlyTime;
            clock.PaintOnce();
            clock.Dispose();
        }

        [Fact]
        public void OsdLabelShowsCentredTextAndPaintsWithDefaultColours()
        {
            using (var bitmap = new Bitmap(100, 20))
            using (var g = Graphics.FromImage(bitmap))
            {
                var centred = new PressableOsdLabel(new Rectangle(0, 0, 100, 20), Color.White, Color.Black, ContentAlignment.MiddleCenter);
                centred.Text = "12";
                Assert.False(centred.Region.IsEmpty(g));
                RectangleF shape = centred.Region.GetBounds(g);
                // Left margin minus right margin within ±3 px means the text's region is centred
                // horizontally.
                Assert.InRange(shape.Left - (100 - shape.Right), -3, 3);

                // Default control colours with top-left alignment must paint without throwing.
                var plain = new PressableOsdLabel(new Rectangle(0, 0, 100, 20), Control.DefaultForeColor, Control.DefaultBackColor, ContentAlignment.TopLeft);
                plain.Text = "12";
                plain.PaintOnce(g);
            }
        }

        [Fact]
        public void MouseDownIsRaisedWhenNothingIsForwarded()
        {
            int pressed = 0;
            // With forwarding off, each control's own MouseDown handler is expected to fire once,
            // giving 2.
            var label = new PressableOsdLabel { SendParentMouseEvents = false };
            var panel = new PressablePanel { SendParentMouseEvents = false };
            label.MouseDown += (s, e) => pressed++;
            panel.MouseDown += (s, e) => pressed++;

            label.Press();
            panel.Press();

            Assert.Equal(2, pressed);
        }

        [Fact]
        public void TimePickerRollsHour24IntoTheNextMonthAndClampsAnHourOver24()
        {
            var picker = new TimePicker();
            picker.MinValue = new DateTime(2024, 1, 31);
            picker.MaxValue = new DateTime(2024, 2, 1);
            // The range runs from Jan 31 to Feb 1. With the caret after the "2" in the hours box,
            // typing '4' makes hour 24, which is expected to roll over to Feb 1 00:00.
            picker.Value = new DateTime(2024, 1, 31, 10, 0, 0);
            var hours = (TextBox)Inner(picker, "Box1");
            picker.Text = "2:00";
            hours.Select(1, 0);
            Raise(hours, "OnKeyPress", new KeyPressEventArgs('4'));
            Assert.Equal(new DateTime(2024, 2, 1), picker.Value);

            // On a range ending Jan 31 23:59, leaving an hours box holding 30 is expected to clamp
            // it to 23:00.
            var sameDay = new TimePicker();
            sameDay.MinValue = new DateTime(2024, 1, 31);
            sameDay.MaxValue = new DateTime(2024, 1, 31, 23, 59, 0);
            sameDay.Text = "30:00";
            Raise(Inner(sameDay, "Box1"), "OnLeave", EventArgs.Empty);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 0, 0), sameDay.Value);
        }

        [Fact]
        public void TimePickerBackspaceWithoutSelectionIsLeftToTheBox()
        {
            var picker = new TimePicker();
            picker.Value = picker.MinValue.AddHours(12).AddMinutes(34);
            var hours = (TextBox)Inner(picker, "Box1");
            var minutes = (TextBox)Inner(picker, "Box2");
            // Carets sit at the end of each two-digit box with nothing selected. Both backspaces
            // should stay unhandled, and unchanged text shows the picker made no edit of its own.
            hours.Select(2, 0);
            minutes.Select(2, 0);
            var onHours = new KeyPressEventArgs('\b');
            var onMinutes = new KeyPressEventArgs('\b');

            Raise(hours, "OnKeyPress", onHours);
            Raise(minutes, "OnKeyPress", onMinutes);

            Assert.False(onHours.Handled);
            Assert.False(onMinutes.Handled);
            Assert.Equal("12:34", picker.Text);
        }

        [Fact]
        public void TimeScaleWithoutAHandleKeepsTheFingerTimeInMillisecondsAcrossARefill()
        {
            // The finger is expected near minute 40 of the 40-minute span.
            var t0 = new DateTime(2020, 5, 1, 10, 0, 0);
            // No CreateControl: the scale is filled before it has a handle.
            var scale = new TimeScale { Size = new Size(400, 40) };
            scale.Fill(new List<TimeSpanBound> {
                new TimeSpanBound(t0.AddMinutes(30), t0.AddMinutes(40)),
                new TimeSpanBound(t0, t0.AddMinutes(10)) });
            scale.SetFingerToDataEnd(true);
            Assert.InRange(scale.CurrentTimeMilliseconds, 39 * 60 * 1000, 41 * 60 * 1000);

            // The refill moves the left bound to 60 minutes before t0. The finger is expected to
            // keep its time, about t0 + 40 minutes, within 2 minutes.
            scale.Fill(new List<TimeSpanBound> {
                new TimeSpanBound(t0.AddMinutes(-60), t0.AddMinutes(-50)),
                new TimeSpanBound(t0.AddMinutes(30), t0.AddMinutes(40)) });
            Assert.InRange(scale.GetValueByPoint(scale.GetFingerPosition()), t0.AddMinutes(38), t0.AddMinutes(42));
        }

        [Fact]
        public void VisualScaleClickNearAnEdgeKeepsTheValueInRange()
        {
            var scale = new VisualScale { Size = new Size(110, 30), Minimum = 0, Maximum = 100 };
            Control panel = Inner(scale, "panel");

            // Clicks one pixel inside each edge of the inner panel are expected to give exactly
            // 100 and 0, never past the range.
            Raise(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, panel.Width - 1, 5, 0));
            Assert.Equal(100, scale.Value);

            Raise(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 5, 0));
            Assert.Equal(0, scale.Value);
        }

        [Fact]
        public void CheckBoxRowsEnableTheirDependentFields()
        {
            // DependableItems names the row that the master check box controls.
            var master = new SettingItem("Use proxy", SettingType.Boolean, false, null, true) { DependableItems = new List<string> { "Proxy" } };
            var group = new GroupControl("Network", new List<SettingItem> { master, new SettingItem("Proxy", SettingType.String) });
            // rows sit in the layout panel after the header; a row's editor follows its label
            Control proxy = group.Controls[0].Controls[2].Controls[1];
            // The master starts false, so the proxy editor is disabled. Checking the master
            // enables it.
            Assert.False(proxy.Enabled);
            ((CheckBox)group.Controls[0].Controls[1].Controls[1]).Checked = true;
            Assert.True(proxy.Enabled);

            // A setting of CheckBox type is expected to get a CheckBox as its editor.
            var own = new GroupControl("Alarm", new List<SettingItem> { new SettingItem("On", SettingType.CheckBox) });
            Assert.IsType<CheckBox>(own.Controls[0].Controls[1].Controls[1]);
        }
    }
}
