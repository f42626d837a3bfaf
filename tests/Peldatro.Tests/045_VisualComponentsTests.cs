using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VideoSource;
using VisualComponents;
using VisualComponents.DialogForms;
using Xunit;

namespace Peldatro.Tests
{
    public class VisualComponentsTests
    {
        private class ClickableScale : DiscreteScale
        {
            public void Press(int x)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
            }
        }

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
            scale.Fill(new List<TimeSpanBound> {
                new TimeSpanBound(t0.AddMinutes(30), t0.AddMinutes(40)),
                new TimeSpanBound(t0, t0.AddMinutes(10)) });

            Assert.Equal(t0, scale.LeftTimeBound);
            Assert.Equal(t0.AddMinutes(40), scale.RightTimeBound);
            Assert.Equal(40 * 60 * 1000, scale.DurationMilliseconds);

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

            var ex = Assert.Throws<IPFormatException>(() => box.Text = "192.168.1");
            Assert.Contains("192.168.1", ex.Message);
            Assert.Equal("...", box.Text);
        }

        [Fact]
        public void PasswordDialogKeepsTheCurrentPasswordUntilBothEntriesMatch()
        {
            using (var form = new ChangePasswordForm("old", "[a-zA-Z0-9\\.]", 15))
            {
                var boxes = form.Controls.OfType<TextBox>().ToArray();
                var ok = form.Controls.OfType<Button>().Single();
                form.Show();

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
            Image normal = new Bitmap(2, 2), pressed = new Bitmap(2, 2), over = new Bitmap(2, 2);
            var button = new PressableBitmapButton { ImageNormal = normal, ImagePressed = pressed, ImageMouseOver = over };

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
            var button = new BitmapButtonExState { ClampDelay = -1 };
            var asked = new List<bool>();
            bool veto = true;
            button.ClampChanging += (s, e) => { asked.Add(e.IsClamped); e.Cancel = !e.IsClamped && veto; };
            button.ClampChanging += (s, e) => { throw new InvalidOperationException(); };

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
    }
}
