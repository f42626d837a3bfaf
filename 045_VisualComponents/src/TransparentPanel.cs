/*
 * Draws a panel that fills itself with its BackColor at an adjustable alpha and paints no
 * background of its own. Mouse presses, moves and releases can also be passed on as window
 * messages to another window. That target is ParentControl when it is set, and Parent otherwise.
 * Each handler converts the mouse position to the target's client coordinates before posting the
 * message.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace VisualComponents
{
	/// <summary>
	/// Класс для панели с прозрачностью
	/// </summary>
	public class TransparentPanel : Panel
	{
		#region constants
		private const int WM_MOUSEMOVE = 0x200;
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int WM_NCLBUTTONUP = 0xA2;
		private const int WM_NCRBUTTONDOWN = 0xA4;
		private const int WM_NCRBUTTONUP = 0xA5;
		/// <summary>
		/// Hit-test codes sent as the wParam of the posted button-down messages.
		/// </summary>
		private const int HT_CLIENT = 1;
		private const int HT_CAPTION = 2;
		#endregion
		#region fields
		/// <summary>
		/// Alpha used by OnPaint, from 0 to 255; the default 0 paints a fully transparent fill.
		/// </summary>
		private int _alfaTransparent;
		private Control _parentControl;
		/// <summary>
		/// On by default, so mouse events are forwarded unless this is turned off.
		/// </summary>
		private bool _sendParentMouseEvents = true;
		#endregion
		#region constructor
		public TransparentPanel() :
			base()
		{
			SetDefaultControlStyles();
			// Applies the styles just set to the existing window.
			this.UpdateStyles();
		}
		#endregion
		#region protected properties
		protected bool IsDesignMode
		{
			get
			{
				// Checks the license manager's usage mode instead of the DesignMode property.
				if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
					return true;
				return false;
			}
		}
		#endregion
		#region properties
		/// <summary>
		/// Alfa составляющая прозрачности 
		/// </summary>
		[
		Browsable(true),
		Category("Appearance"),
		Description("Alfa составляющая прозрачности. Принимает значения от 0-255"),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public int AlfaTransparent
		{
			get
			{
				return _alfaTransparent;
			}
			set
			{
				// Values outside 0..255 throw and leave the previous alpha in place.
				if (value < 0 || value > 255)
					throw new ArgumentException("Invalid value 'AlfaTransparent'");
				_alfaTransparent = value;
			}
		}
		/// <summary>
		/// Отправлять события мыши родительскому Control
		/// </summary>
		[
		Browsable(true),
		Category("Appearance"),
		Description("Отправлять события мыши родительскому Control"),
		RefreshProperties(RefreshProperties.None)
		]
		public bool SendParentMouseEvents
		{
			get
			{
				return _sendParentMouseEvents;
			}
			set
			{
				_sendParentMouseEvents = value;
			}
		}

		/// <summary>
		/// Optional forwarding target that takes priority over Parent.
		/// </summary>
		public Control ParentControl
		{
			get
			{
				return _parentControl;
			}
			set
			{
				_parentControl = value;
			}
		}
		#endregion
		#region events overrides
		/// <summary>
		/// A left press posts a non-client left-down message with HT_CLIENT, and a right press
		/// posts a non-client right-down message with HT_CAPTION. Here, a zero handle only skips
		/// the posting. In OnMouseMove and OnMouseUp it throws.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if ((_parentControl == null && Parent == null) || !SendParentMouseEvents)
			{
				base.OnMouseDown(e);
				return;
			}
			IntPtr parent = IntPtr.Zero;
			if (_parentControl != null)
				parent = _parentControl.Handle;
			else
				parent = this.Parent.Handle;

			if (parent != IntPtr.Zero)
			{
				Point systemMousePos = this.PointToScreen(
					new Point(e.X, e.Y)
						);
				Point parentClientPos = Point.Empty;
				if (_parentControl != null)
					parentClientPos = _parentControl.PointToClient(systemMousePos);
				else
					parentClientPos = this.Parent.PointToClient(systemMousePos);
				// Packs Y into the high word and X into the low word; e.g. (3,5) gives 0x50003.
				// Negative coordinates corrupt the other half.
				IntPtr coordinatesParam = new IntPtr(
					(parentClientPos.Y << 16) +
					parentClientPos.X
					);
				if (e.Button == MouseButtons.Left)
					WinMessageApi.PostMessage(parent, WM_NCLBUTTONDOWN, HT_CLIENT, coordinatesParam);
				if (e.Button == MouseButtons.Right)
					WinMessageApi.PostMessage(parent, WM_NCRBUTTONDOWN, HT_CAPTION, coordinatesParam);
			}

			// Unlike OnMouseMove and OnMouseUp, the base handler runs after the message has been
			// posted.
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if ((_parentControl == null && Parent == null) || !SendParentMouseEvents)
				return;
			IntPtr parent = IntPtr.Zero;
			if (_parentControl != null)
				parent = _parentControl.Handle;
			else
				parent = this.Parent.Handle;

			if (parent != IntPtr.Zero)
			{
				Point systemMousePos = this.PointToScreen(
					new Point(e.X, e.Y)
						);
				Point parentClientPos = Point.Empty;
				if (_parentControl != null)
					parentClientPos = _parentControl.PointToClient(systemMousePos);
				else
					parentClientPos = this.Parent.PointToClient(systemMousePos);
				// Packed the same way as in OnMouseDown.
				IntPtr coordinatesParam = new IntPtr(
					(parentClientPos.Y << 16) +
					parentClientPos.X
					);
				// Moves are forwarded only while the left or right button is held.
				if (e.Button == MouseButtons.Left)
					WinMessageApi.PostMessage(parent, WM_MOUSEMOVE, 0, coordinatesParam);
				if (e.Button == MouseButtons.Right)
				{
					WinMessageApi.PostMessage(parent, WM_MOUSEMOVE, 0, coordinatesParam);
				}
			}
			else
				throw new ArgumentException("Parent handle is zero");
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if ((_parentControl == null && Parent == null) || !SendParentMouseEvents)
				return;
			IntPtr parent = IntPtr.Zero;
			if (_parentControl != null)
				parent = _parentControl.Handle;
			else
				parent = this.Parent.Handle;

			if (parent != IntPtr.Zero)
			{
				Point systemMousePos = this.PointToScreen(
					new Point(e.X, e.Y)
						);
				Point parentClientPos = Point.Empty;
				if (_parentControl != null)
					parentClientPos = _parentControl.PointToClient(systemMousePos);
				else
					parentClientPos = this.Parent.PointToClient(systemMousePos);
				IntPtr coordinatesParam = new IntPtr(
					(parentClientPos.Y << 16) +
					parentClientPos.X
					);
				// Releases post the matching non-client button-up messages with a wParam of 0.
				if (e.Button == MouseButtons.Left)
					WinMessageApi.PostMessage(parent, WM_NCLBUTTONUP, 0, coordinatesParam);
				if (e.Button == MouseButtons.Right)
					WinMessageApi.PostMessage(parent, WM_NCRBUTTONUP, 0, coordinatesParam);
			}
			else
				throw new ArgumentException("Parent handle is zero");
		}
		#endregion
		#region protected methods
		private void SetDefaultControlStyles()
		{
			// Opaque stops the framework from painting a background, so OnPaint's fill is the only
			// drawing.
			SetStyle(ControlStyles.Opaque | ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}
		#endregion
		#region overrides
		/// <summary>
		/// Override CreateParams to be able set TransParent style in our Control
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// ORs the extra bit into the base extended style, so all existing style bits are
				// kept.
				cp.ExStyle = cp.ExStyle | 0x20;

				return cp;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Covers the whole control with BackColor at the chosen alpha; for example, 128 gives
			// a half-opaque tint over whatever lies beneath.
			e.Graphics.FillRectangle(
				new SolidBrush(
						Color.FromArgb(this.AlfaTransparent, this.BackColor)
					), 0, 0, this.Width, this.Height);
			e.Graphics.Flush();
			base.OnPaint(e);
		}

		/// <summary>
		/// Left empty so no background is drawn before the translucent fill in OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		#endregion
	}
}
