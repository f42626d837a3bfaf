/*
 * Handles replacing a camera's connection password. One check flags an intercom that still uses
 * its default password. The change routine asks for a new password in a dialog when the caller
 * gives none. It then writes that password to the camera's first level-1 user account and reports
 * any failure in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VisualComponents.DialogForms;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq;

namespace Peldatro.Camera.Helpers
{
    public sealed class CameraHelper
    {
        public const string UnknownModel = "unknown";

        #region

        private const bool isDebug = false;

        #endregion

        public static bool IsNeedToChangeDefaultPasswordForIntercom(IAMCamera camera)
        {
            // True only for an intercom whose current connection password equals the password in
            // its default connection options.
            if (camera.IsIntercom && camera.conString.password == camera.GetDefaultConnectOptions().DefaultConString.password)
                return true;

            return false;
        }

        public static bool ChangePasswordForIntercom(IAMCamera camera, ref string newPassword)
        {
            // For intercoms, the password is at most 15 characters, each matching the character
            // class of Latin letters, digits and dot.
            return ChangePasswordForCamera(camera, ref newPassword, 15, "[a-zA-Z0-9\\.]");
        }
        
        public static bool ChangePasswordForCamera(IAMCamera camera, ref string newPassword, int passwordMaxLength, string regexPatternOfPasswordValidChars)
        {
            bool isPasswordChanged = false;
            // The dialog opens only when the password is null or empty, and its result is written
            // back to the caller through the ref parameter.
            if (string.IsNullOrEmpty(newPassword))
                using (ChangePasswordForm changePasswordForm = new ChangePasswordForm(
                    camera.conString.password,
                    regexPatternOfPasswordValidChars,
                    passwordMaxLength
                    ))
                {
                    changePasswordForm.ShowDialog();
                    newPassword = changePasswordForm.NewPassword;
                }
            // An unchanged password returns false before any user configuration is read from the
            // camera.
            if (newPassword == camera.conString.password)
                return isPasswordChanged;

            try
            {
                List<IAMUserOptions> userList = camera.GetUserConfig();
                IAMUserOptions user = null;
                if (userList.Any())
                {
                    // Only the first user with level 1 is changed, and its username is overwritten
                    // with the connection login before saving.
                    user = userList.Find(item => item.level == 1);
                }
                if (user != null)
                {
                    user.password = newPassword;
                    user.username = camera.conString.login;
                    if (camera.SetUserConfig(user) == HHERR_CODE.LH_OK)
                        isPasswordChanged = true;
                    else
                        MessageBox.Show(ErrorMessages.CameraHelper_ChangePasswordForCamera_ErrorSetUserConfig);
                }
                else
                    MessageBox.Show(ErrorMessages.CameraHelper_ChangePasswordForCamera_ErrorSetUserConfig);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                MessageBox.Show(ErrorMessages.CameraHelper_ChangePasswordForCamera_ErrorSetUserConfig);
            }

            // This stays false unless SetUserConfig returned LH_OK; an empty user list, no level-1
            // user or an exception all show the error message.
            return isPasswordChanged;
        }


    }

}
