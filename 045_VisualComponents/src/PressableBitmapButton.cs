using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using XCtrls;

namespace VisualComponents
{
    /// <summary>
    /// Provides a button being able to stay pressed.
    /// </summary>
    public class PressableBitmapButton : BitmapButton
    {
        /// <summary>
        /// Saves the Mouse-Over image while the button is pressed.
        /// </summary>
        private Image ImageMouseOverPressed;

        /// <summary>
        /// Saves the pressed state.
        /// </summary>
        private bool pressed;

        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Gets or sets the Pressed state of the button.
        /// </summary>
        public bool	Pressed
	    {
            get { return pressed; }            
		
		    set
		    {
				// Only real changes swap images; setting the same value twice must not swap them
				// back.
				if (pressed != value)
				{
					// When the button becomes pressed, save the MouseOverImage and set the pressed state
					// image as the Mouse-Over image, such that the dipslayed image won't change until 
					// the next MouseLeave.
					if (value == true)
					{
						// The original Mouse-Over image is kept here so that unpressing can
						// restore it.
						ImageMouseOverPressed = ImageMouseOver;
						ImageMouseOver        = ImagePressed;
					}

					// Otherwise restore the saved Mouse-Over image.
					else
					{
                        ImageMouseOver = ImageMouseOverPressed;
					}

					// Exchange the ImageNormal with the ImagePressed.
					Image img   = ImageNormal;
					// While pressed, ImageNormal and ImagePressed are held swapped. Unpressing
					// swaps them back, so the originals return only if each change goes through
					// this setter.
					ImageNormal = ImagePressed;
					ImagePressed= img;

					// Save the pressed state.
					pressed = value;

					// Invalidate the button.
					Invalidate();
				}
		    }
	    }

        /// <summary>
        /// Construstor.
        /// </summary>
        public PressableBitmapButton()
        {
        }

        /// <summary>
        /// Is called when the button has been clicked.
        /// </summary>
        /// <remarks>
        /// Changes the state between "Pressed" and "Unpressed" resp.
        /// </remarks>
        /// <param name="e">Standard OnClick parameter.</param>
        protected override void OnClick(EventArgs e)
        {
            // Change the state.
            Pressed	= !Pressed;

            // Pass the event to base.
            base.OnClick(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
