/*
 * Adds a latched "clamped" (held-down) state and custom painting to a bitmap button. A click goes
 * through OnClick to SwitchClamped, which calls MakeClamped or MakeUnclamped; both raise
 * ClampChanging so a subscriber can cancel the change. When ClampDelay is not negative, a one-shot
 * timer marshalled to the UI thread unclamps the button after the delay. The clamp code and the
 * paint overrides share _isClamped and btnState: clamping forces Pushed, and painting picks
 * gradients, offsets and images from btnState. Mouse, focus, timer and click handling all return
 * early while the control is disabled or ClampEnabled is false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.ComponentModel;

using Peldatro.ApplicationEnviroment;
using Peldatro.DifferentPublishExceptions;

using System.Timers;

namespace VisualComponents
{
	public class BitmapButtonEx : XCtrls.BitmapButton
	{
		/// <summary>
		/// Происходит перед изменением состояния Clamped
		/// </summary>
		public event EventHandler<ClampChangingEventArgs> ClampChanging;

		/// <summary>
		/// Вызывается для оповещения о событии ClampChange
		/// </summary>
		/// <param name="e"></param>
		protected void OnClampChanging(ClampChangingEventArgs e) {
			// The delegate is copied to a local so that the null check and the loop use the same
			// invocation list, even if subscriptions change meanwhile.
			EventHandler<ClampChangingEventArgs> handler = ClampChanging;
			if (handler != null) {
				// Each subscriber is invoked separately and its exceptions are swallowed, so a
				// throwing handler doesn't stop the rest. All handlers share one args object, so a
				// later handler sees and can overwrite Cancel set by an earlier one.
				foreach (Delegate d in handler.GetInvocationList()) {
					try {
						d.Method.Invoke(d.Target, new object[] { this, e });
					} catch {  }
				}
			}
		}
		#region Свойства для настройки внешнего вида
		#region Специфичные
		/// <summary>
		/// These appearance setters don't call Invalidate; at run time a change shows only at the
		/// next repaint.
		/// </summary>
		private bool _BackgroundDisplayed = true;
		[Description("Включает градиентную заливку фона")]
		[Browsable(true),RefreshProperties(RefreshProperties.Repaint),Category("Appearance")]
		public bool BackgroundDisplayed {
			get { return _BackgroundDisplayed;}
			set { _BackgroundDisplayed = value;}
		}

		private bool _BorderDisplayed = false;
		[Description("Определяет, требуется ли рисовать рамку вокруг кнопки")]
		[Browsable(true), RefreshProperties(RefreshProperties.Repaint), Category("Appearance")]
		public bool BorderDisplayed {
			get { return _BorderDisplayed;}
			set { _BorderDisplayed = value;}
		}

		private bool _InnerBorderEnabled = false;
		[Description("Включает рисование внутренней границы кнопки")]
		[Browsable(true),RefreshProperties(RefreshProperties.Repaint),Category("Appearance")]
		public bool InnerBorderEnabled 
		{
			get { return _InnerBorderEnabled;}
			set { _InnerBorderEnabled = value;}
		}

		
		private System.Drawing.Image _ImageClampedMouseOver=null;
		[Browsable(true),RefreshProperties(RefreshProperties.Repaint),Category("Appearance")]
		[Description("Задает изображение для кнопки в Зажатом состоянии, когда над ней находится указатель мыши.")]
		public System.Drawing.Image ImageClampedMouseOver
		{
			get { return _ImageClampedMouseOver;}
			set { _ImageClampedMouseOver = value;}
		}
		#endregion
		#endregion
		#region Свойства для управления
		private System.Timers.Timer _clampTimer=null;
		private int _clampDelay = 0;
		/// <summary>
		/// Позволяет оставить кнопку в Зажатом состоянии на заданное время (в мс).
		/// При значении = 0 кнопка ведется себя как обычно.
		/// При значении &lt; 0 кнопка остается зажатой до отжатия.
		/// </summary>
		[Description("Позволяет оставить кнопку в Зажатом состоянии на заданное время (в мс). При значении = 0 кнопка ведется себя как обычно. При значении < 0 кнопка остается зажатой до отжатия.")]
		[Browsable(true),RefreshProperties(RefreshProperties.None),Category("Behavior")]
		public int ClampDelay
		{
			get { return _clampDelay;}
			set { 
				_clampDelay = value;
				// The interval is only updated here and a running timer is not restarted. Zero sets
				// the 1 ms interval used at clamp; a negative value stops a pending unclamp, which
				// leaves the button clamped until it is clicked again.
				if (_clampTimer != null) {
					//Если таймер уже был задействован
					if (_clampDelay >= 0) {
						// System.Timers.Timer rejects an Interval of zero or less, hence the floor
						// of 1. MakeClamped later sets ClampDelay + 1, so a delay of 200 gives 200
						// here but 201 at the next clamp.
						_clampTimer.Interval = Math.Max(_clampDelay, 1);
					} else
						_clampTimer.Stop();
				}
			}
		}


		private bool _isClamped=false;
		/// <summary>
		/// Указывает, находится ли кнопка в Зажатом состоянии
		/// </summary>
		[Browsable(false)]
		public bool IsClamped
		{
			get { return _isClamped;}
		}
		/// <summary>
		/// When false, click, mouse, focus and timer handling all return early, so the clamp state
		/// stays where it was.
		/// </summary>
		private bool clampEnabled = true;

		public bool ClampEnabled
		{
			get { return clampEnabled; }
			set { clampEnabled = value; }
		}
		#endregion

		public BitmapButtonEx()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// The timer is stopped and its Elapsed handler detached before disposal, so it
				// can't call back into the control afterwards. Nulling it lets MakeClamped create
				// a fresh timer if needed.
				if (_clampTimer != null) {
					_clampTimer.Stop();
					_clampTimer.Elapsed -= new ElapsedEventHandler(_clampTimer_Elapsed);
					_clampTimer.Dispose();
					_clampTimer = null;
				}
			}
			base.Dispose( disposing );
		}
		#region Рисование
		protected override void paint_Background(System.Windows.Forms.PaintEventArgs e) {
			if (e == null) return;
			if (e.Graphics == null) return;

			e.Graphics.Clear(this.BackColor);

			// The gradient is drawn only in MouseOver and Pushed; in the other states the plain
			// BackColor clear above is the whole background.
			if (btnState == BtnState.MouseOver || btnState == BtnState.Pushed) {
				if (_BackgroundDisplayed) {
					Rectangle back_rect = new Rectangle(0,0,this.Size.Width,this.Size.Height);

					Color[] mc = null;
					float[] mp = null;

					mc = new Color[6] { 
										  Blend(this.BackColor, Color.White, 30),
										  Blend(this.BackColor, Color.White, 15),
										  Blend(this.BackColor, Color.Black, 0),
										  Blend(this.BackColor, Color.Black, 0),
										  Blend(this.BackColor, Color.White, 20),
										  Blend(this.BackColor, Color.White, 15),
									  };

					// GDI+ requires the positions to match the colours in count and to run from 0
					// to 1. Here the edge bands are lightened and the 0.4–0.6 middle band uses the
					// blends with weight 0.
					mp = new float[6] { 0f, 0.05f, 0.4f, 0.6f, 0.95f, 1f };

					ColorBlend cb = new ColorBlend();
					cb.Colors = mc;
					cb.Positions = mp;


					// The two colours passed here are replaced by the multi-colour blend assigned
					// to InterpolationColors next.
					LinearGradientBrush lgb = new LinearGradientBrush(back_rect, this.BackColor, Blend(this.BackColor, this.BackColor, 10), LinearGradientMode.Vertical);

					lgb.InterpolationColors = cb;

					e.Graphics.FillRectangle(lgb, back_rect);

					lgb.Dispose();
				}
			}
		}
		protected override void paint_Border(System.Windows.Forms.PaintEventArgs e) {
			if (e == null) return;
			if (e.Graphics == null) return;
			if (!_BorderDisplayed) return;
			Pen pen = new Pen(BorderColor, 1f);
			// Width - 1 and Height - 1 are the last pixel indices, so a 1-pixel line along them
			// stays inside the control.
			Point[] borderPoints = border_Get(0, 0, this.Width - 1, this.Height - 1);
			e.Graphics.DrawLines(pen, borderPoints);
			pen.Dispose();
		}
		protected override void paint_InnerBorder(System.Windows.Forms.PaintEventArgs e) {
			if (e == null) return;
			if (e.Graphics == null) return;
			if (!_InnerBorderEnabled) return;

			Rectangle rect_2 = new Rectangle(0, 0, this.Size.Width, this.Size.Height);

			Color c = this.BackColor;

			switch (btnState) {
				case BtnState.Inactive:
					c = Color.Gray;
					break;
				case BtnState.Normal:
					if (this.Focused)
						c = InnerBorderColor_Focus;
					else
						c = InnerBorderColor;
					break;
				case BtnState.Pushed:
					c = Blend(InnerBorderColor_Focus, Color.Black, 10);
					break;
				case BtnState.MouseOver:
					c = InnerBorderColor_MouseOver;
					break;
			}

			Color[] myColors = null;

			float[] colorPositions = null;

			// In Pushed the gradient is dark at the top and light at the bottom, the reverse of
			// the other states, which gives a sunken look.
			if (this.btnState == BtnState.Pushed) {
				myColors = new Color[6] { 
										 Blend(c,Color.Black,20),
										 Blend(c,Color.Black,10),
										 Blend(c,Color.White,0),
										 Blend(c,Color.White,50),
										 Blend(c,Color.White,85),
										 Blend(c,Color.White,90),
									 };

				colorPositions = new float[6] { 0f, 0.2f, 0.5f, 0.6f, 0.9f, 1f };

			} else {
				myColors = new Color[6] { 
										  Blend(c, Color.White, 80),
										  Blend(c, Color.White, 60),
										  Blend(c, Color.White, 10),
										  Blend(c, Color.White, 0),

										  Blend(c, Color.Black, 20),
										  Blend(c, Color.Black, 50),
										  

									  };

				colorPositions = new float[6] { 0f, 0.2f, 0.5f, 0.6f, 0.9f, 1f };
			}
			ColorBlend cb = new ColorBlend();
			cb.Colors = myColors;
			cb.Positions = colorPositions;


			LinearGradientBrush brush2 = new LinearGradientBrush(rect_2, this.BackColor, Blend(this.BackColor, this.BackColor, 10), LinearGradientMode.Vertical);
			brush2.InterpolationColors = cb;
			using (Pen pen2 = new Pen(brush2, 1f)) {

				Point[] borderPoints = border_Get(0, 0, this.Width - 1, this.Height - 1);

				// border_Contract works on the same array by ref, so the second pass draws the
				// points after two contractions, each line offset once more than the first.
				border_Contract(1, ref borderPoints);
				e.Graphics.DrawLines(pen2, borderPoints);

				border_Contract(1, ref borderPoints);
				e.Graphics.DrawLines(pen2, borderPoints);

			}
			brush2.Dispose();

		}
		protected override void paint_Text(System.Windows.Forms.PaintEventArgs e) {
			if (e == null) return;
			if (e.Graphics == null) return;

			Rectangle txtRect = GetTextDestinationRect();

			// Pressed text moves down 1 pixel, while paint_Image moves the image down 2 pixels.
			if (btnState == BtnState.Pushed && this.OffsetPressedContent) {
					txtRect.Offset(0, 1);
			}

			SizeF szf = txt_Size(e.Graphics, this.Text, this.Font);

			Point p_top_left = Calculate_LeftEdgeTopEdge(this.TextAlign, txtRect, (int)szf.Width, (int)szf.Height);

			// A disabled button draws a white copy offset by (1,1) under dark grey text, then
			// returns early, so it skips the drop shadow and ForeColor.
			if (btnState == BtnState.Inactive) {
				e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(Color.White), p_top_left.X + 1, p_top_left.Y + 1);
				e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), p_top_left.X, p_top_left.Y);
				return;
			}

			// Five translucent black copies are drawn under the text: alpha 50 at one-pixel
			// offsets and alpha 20 at the diagonal and two-pixel offsets.
			if (this.TextDropShadow) {
				Brush brush1_sh = new SolidBrush(Color.FromArgb(50, Color.Black));
				Brush brush2_sh = new SolidBrush(Color.FromArgb(20, Color.Black));
				e.Graphics.DrawString(this.Text, this.Font, brush1_sh, p_top_left.X, p_top_left.Y + 1);
				e.Graphics.DrawString(this.Text, this.Font, brush1_sh, p_top_left.X + 1, p_top_left.Y);
				e.Graphics.DrawString(this.Text, this.Font, brush2_sh, p_top_left.X + 1, p_top_left.Y + 1);
				e.Graphics.DrawString(this.Text, this.Font, brush2_sh, p_top_left.X, p_top_left.Y + 2);
				e.Graphics.DrawString(this.Text, this.Font, brush2_sh, p_top_left.X + 2, p_top_left.Y);
				brush1_sh.Dispose();
				brush2_sh.Dispose();
			}
			e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), p_top_left.X, p_top_left.Y);
		}
		protected override void paint_Image(System.Windows.Forms.PaintEventArgs e) {
			if (e == null) return;
			if (e.Graphics == null) return;

			Image imgCurrent = GetCurrentImage(this.btnState);
			if (imgCurrent != null) {

				Graphics gg = e.Graphics;

				Rectangle destRect = GetImageDestinationRect();

				// The content moves down only when the state is Pushed and _OffsetPressedContent
				// is set.
				if (btnState == BtnState.Pushed && this._OffsetPressedContent) {
					
					destRect.Offset(0, 2);
				}

				if(this.StretchImage) {
					gg.DrawImage(imgCurrent,destRect,0,0,imgCurrent.Width,imgCurrent.Height,GraphicsUnit.Pixel);
				} else {
					this.GetImageDestinationRect();
					gg.DrawImage(imgCurrent,destRect,0,0,imgCurrent.Width,imgCurrent.Height,GraphicsUnit.Pixel);
				}
				paint_ImageBorder(gg,destRect);
			}
		}

		protected override Image GetImageMouseOver() {
			// Priority order: the clamped hover image while clamped, if one is set; then
			// ImageMouseOver; then the normal image.
			Image imgMouseOver= GetImageNormal(); //По умолчанию берем то, что в нормальном состоянии
			if (IsClamped && this.ImageClampedMouseOver!=null) {
				imgMouseOver=this.ImageClampedMouseOver;
			} else if (this.ImageMouseOver!=null) imgMouseOver=this.ImageMouseOver;
			return imgMouseOver;
		}
		#endregion
	
		#region Дополнительно
		//Преобразование в ЧБ
		public override Bitmap ConvertToGrayscale(Bitmap source) {
			Color bkClr=this.BackColor;
			Bitmap bm_dest = new Bitmap(source.Width, source.Height);
			int nWidth=source.Width,nHeight=source.Height;
			// Each pixel gets the luma weights 0.3/0.59/0.11. A fully opaque pixel keeps its gray
			// directly. A translucent one is blended with BackColor by alpha as a percentage; for
			// example A = 128 gives 128/255*100 = 50.2, truncated to 50. The result is opaque, so
			// transparency is flattened onto BackColor.
			for (int i=0;i<nHeight;i++) {
				for (int j=0;j<nWidth;j++) {
					// get one pixel
					Color clr = source.GetPixel(j, i);
					// apply drawing equation
					int avg = (int)(clr.R * 0.3 + clr.G * 0.59 + clr.B * 0.11);
					Color newclr = Color.FromArgb(avg, avg, avg);
					// set one pixel
					bm_dest.SetPixel(j, i, clr.A==255?newclr:Blend(bkClr,newclr,(int)(clr.A/255d*100d)));
				}
			}
			return bm_dest;
		}
		#endregion

		#region Функционал не свойствених билдеру кнопок
		private void MakeClamped() {
			// A second clamp does nothing and doesn't restart the timer, so the first timeout
			// still applies.
			if (_isClamped) { return; }
			// The argument is false when clamping and true when unclamping. Returning on Cancel
			// leaves both state and timer untouched.
			ClampChangingEventArgs ex = new ClampChangingEventArgs(false);
			OnClampChanging(ex);
			if (ex.Cancel) return;


			// A negative delay creates no timer, so the button stays clamped until SwitchClamped
			// unclamps it.
			if (_clampDelay >= 0) {
				if (_clampTimer == null) {
					_clampTimer = new System.Timers.Timer();
					_clampTimer.Elapsed += new ElapsedEventHandler(this._clampTimer_Elapsed);
					// AutoReset false makes each Start give one Elapsed. SynchronizingObject
					// marshals that call to the control's thread.
					_clampTimer.AutoReset = false;
					_clampTimer.SynchronizingObject = this;
				}

				//Важно! Мы добавляем 1 мс, т.к.
				//таймер может сработать немного раньше положенного
				_clampTimer.Interval = _clampDelay + 1;
				_clampTimer.Start();
			}
			_isClamped = true;
			btnState = BtnState.Pushed;
			//Перерисовка
			this.Invalidate();
		}
		private void MakeUnclamped() {
			if (!_isClamped) { return; }
			
			ClampChangingEventArgs ex = new ClampChangingEventArgs(true);
			OnClampChanging(ex);

			// On cancel the timer is restarted, so the unclamp is retried after another interval.
			// For example, with a delay of 500, a handler that keeps cancelling is asked again
			// every 501 ms.
			if (ex.Cancel) {
				if (_clampTimer != null) {
					_clampTimer.Start();
				}
				return;
			} else {
			_isClamped = false;
		
			btnState = BtnState.Normal;
			//Перерисовка
			this.Invalidate();
			}

		}
		/// <summary>
		/// Unlike MakeUnclamped, this raises no ClampChanging and can't be cancelled; it is used
		/// when the control is disabled.
		/// </summary>
		private void ForciblyUnclamped() {
			if (!_isClamped) return;
			if (_clampTimer != null) _clampTimer.Stop();
			_isClamped = false;
			
			btnState = BtnState.Normal;
			//Перерисовка
			this.Invalidate();
		}
		#endregion

		/// <summary>
		/// This runs on the UI thread, because the control is set as the SynchronizingObject of the
		/// System.Timers.Timer. MakeUnclamped then raises ClampChanging and sets the state from
		/// that thread.
		/// </summary>
		private void _clampTimer_Elapsed(object sender, ElapsedEventArgs e) {
			// A tick arriving while disabled or with clamping off is dropped without restarting
			// the timer.
			if (!Enabled || !clampEnabled) return;
			MakeUnclamped();
		}

		protected override void BeforeMouseDown(MouseEventArgs e) {
			if (!Enabled || !clampEnabled) return;
			base.BeforeMouseDown(e);
		}

		protected override void BeforeMouseUp(MouseEventArgs e) {
			if (!Enabled || !clampEnabled) return;
			base.BeforeMouseUp(e);
		}

		/// <summary>
		/// The base handler isn't called. When the mouse isn't captured, leaving keeps a clamped
		/// button drawn as Pushed rather than Normal.
		/// </summary>
		protected override void BeforeMouseLeave(EventArgs e) {
			if (!Enabled || !clampEnabled) return;
			if (!this.CapturingMouse) {
				btnState = (_isClamped ? BtnState.Pushed : BtnState.Normal);
				//Перерисовка
				this.Invalidate();
			}
		}

		protected override void BeforeMouseMove(MouseEventArgs e) {
			if (!Enabled || !clampEnabled) return;
			base.BeforeMouseMove(e);
		}

		/// <summary>
		/// This isn't gated by ClampEnabled. Disabling unclamps without raising ClampChanging
		/// before switching to Inactive.
		/// </summary>
		protected override void BeforeEnabledChanged(EventArgs e) {
			if (!this.Enabled) {
				ForciblyUnclamped();
				btnState = BtnState.Inactive;
			} else
				btnState = BtnState.Normal;
			//Перерисовка
			this.Invalidate();
		}

		protected override void BeforeLostFocus(EventArgs e) {
			if (!Enabled || !clampEnabled) return;
			// A clamped button keeps its Pushed look after losing focus.
			if (!_isClamped)
				btnState = BtnState.Normal;
			//Перерисовка
			this.Invalidate();
		}
		#region Предок

		/// <summary>
		/// SwitchClamped runs before base.OnClick, so Click handlers already see the new IsClamped.
		/// When the guard returns, base.OnClick is skipped too.
		/// </summary>
		protected override void OnClick(EventArgs e) {
			if (!Enabled || !clampEnabled) return;
			SwitchClamped();
			base.OnClick (e);
		}

		public virtual void SwitchClamped() {
			if (!Enabled || !clampEnabled) return;
			// A negative delay makes clicks toggle the clamp. Otherwise a click only clamps and
			// the timer releases it; for example, with a delay of 300 a second click within 301 ms
			// changes nothing.
			if (_clampDelay < 0) {
				if (!_isClamped) {
					MakeClamped();
				} else {
					MakeUnclamped();
				}
			} else {
				MakeClamped();
			}
		}
		#endregion
	}
}
