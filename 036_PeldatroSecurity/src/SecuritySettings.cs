/*
 * Keeps the application's access-control state in static memory: passwords, the security on/off
 * flag, per-function rights and the current role. All of it is held as strings in one Hashtable,
 * which is loaded and persisted through ApplicationEnviroment app settings. Authentication and
 * AuthenticationMainForm call Get to reload the table before deciding whether to show the
 * identification or authentication dialog. Identification, Restore and the grid's edits call Save
 * to write it back. GetRight and SetRight read and write single function rights, and shell mode
 * forces some rights off. ForMonoWork stores a separate monopoly flag and, for the Operator role,
 * blocks system hotkeys and hides the taskbar and Task Manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;

namespace Peldatro.Security
{
    /// <summary>
    /// Типы ролей пользователей.
    /// </summary>
    public enum UserRole
    {
        /// <summary>
        /// Administrator is zero, so it is also the default value of any UserRole field.
        /// </summary>
        Administrator = 0,
        /// <summary>
        /// SuperUser is declared equal to Operator, so both names share this value and any check
        /// against Operator also matches SuperUser.
        /// </summary>
        Operator,
        // the player (028) names the role whose rights come from these settings so
        SuperUser = Operator
    }


    /// <summary>
    /// Типы функций для ограниченного доступа.
    /// </summary>
    public enum UserFunctions
    {
        /// <summary>
        /// Values run from zero without gaps. The settings grid uses each value as its row index,
        /// and each ToString name is both the Hashtable key and the resource key for the row's
        /// caption.
        /// </summary>
        IsEnableMinMainForm = 0,
        IsEnableExitMainForm,
        IsEnableEventForm,
        IsEnableLogForm,
        IsEnableOption,
        IsEnableOptionCamList,
        IsEnableOptionCam,
        IsEnableOptionMonitor,
        IsEnableMinPlayer,
        IsEnablePlayerOption,
        IsEnablePTZControl,
        IsEnablePTZSetup,
        IsEnableOSDMenu,
        IsEnableDisconnection,
        IsEnableOpenDoorIntercom,
        IsEnableTalkIntercom,
        IsEnbleJoystick        
    }

    /// <summary>
    /// Функции работы с паролем.
    /// </summary>
    public static class SecuritySettings
    {
        /// <summary>
        /// ключ для алмиинистратора 
        /// </summary>
        public const string administratorKey = "Administrator";

        /// <summary>
        /// ключ для оператора
        /// </summary>
        public const string operatorKey = "Operator";
        /// <summary>
        /// Key under which the security on/off flag is stored as "True" or "False"; an empty value
        /// means it was never set.
        /// </summary>
        private const string secureEnableKey = "SecureEnable";
        
        /// <summary>
        /// Таблица для хранения параметров безопасности
        /// </summary>
        public static Hashtable settingsHashtable = new Hashtable();

        // use operator authentication
        internal static bool isUseOperatorAuth;

        // use security limitations
        internal static bool isEnable = false;
        //текущая роль пользователя
        private static UserRole currentRoile = UserRole.Administrator;

        // заглушка для необязательного параметра
        private static EventHandler OnRoleChangedObject = 
            delegate(object sender, EventArgs e) 
            { }; 

        /// <summary>
        /// Functions that GetRight reports as denied whenever IsShellMode is true, regardless of
        /// the stored value.
        /// </summary>
        private static List<UserFunctions> ShellModeIllegalFunctions = new List<UserFunctions> 
            { 
                UserFunctions.IsEnableMinMainForm,
                UserFunctions.IsEnableMinPlayer 
            }; 
        
        /// <summary>
        /// The event is generated when the role changes.
        /// </summary>
        public static event EventHandler OnRoleChanged = OnRoleChangedObject;

        /// <summary>
        /// Текущая роль пользователя.
        /// </summary>
        public static UserRole CurrentRole
        {
            get { return currentRoile; }
            set 
            { 
               currentRoile = value;
               // The event starts with a no-op handler, so raising it here needs no null check;
               // handlers receive the boxed value true as sender and null arguments.
               OnRoleChanged(true, null);
            }
        }
        /// <summary>
        /// Вкл/выкл . безопасность.
        /// </summary>
        public static bool IsEnable
        {
            get { return isEnable; }
            // Sets only the in-memory flag; nothing is persisted until Identification or Restore
            // writes SecureEnable and calls Save.
            set { isEnable = value; }
        }
        /// <summary>
        /// Shell mode for 3G\LTE.
        /// </summary>
        public static bool IsShellMode
        {
            // Not persisted; it starts false and is cleared by StopShellMode.
            get;
            set;
        }


        /// <summary>
        /// Resets the table so that every known key maps to an empty string: both passwords, the
        /// enable flag and one entry per UserFunctions name. Add throws on a duplicate key, so the
        /// Clear first is required when Get runs again.
        /// </summary>
        private static void CreateHashtable()
        {
            settingsHashtable.Clear();            
            settingsHashtable.Add(administratorKey, "");
            settingsHashtable.Add(operatorKey, "");
            settingsHashtable.Add(secureEnableKey, "");
            foreach (UserFunctions function in Enum.GetValues(typeof(UserFunctions)))
            {
                settingsHashtable.Add(function.ToString(), "");
            }
           
        }

        /// <summary>
        /// Установить заначение параметра безопасности.
        /// </summary>
        /// <param name="valueName">имя параметра функции пользователя.</param>
        /// <param name="state">значение параметра функции пользователя.</param>
        public static void SetRight(UserFunctions valueName, bool state)
        {
          
            // Stores the right as the text "True" or "False", the form that GetRight later parses.
            if (settingsHashtable.Contains(valueName.ToString()))
            {
                settingsHashtable[valueName.ToString() ] = state.ToString();
            }
            else
            {
                settingsHashtable.Add(valueName.ToString(), state.ToString());
            }

        }
        /// <summary>
        /// Получить значение параметра безопасности.
        /// </summary>
        /// <param name="valueName">имя параметра функции пользователя.</param>
        /// <returns></returns>
        public static bool GetRight(UserFunctions valueName)
        {
            // Shell mode overrides the table: a listed function reads as denied and its stored
            // value is left untouched.
            if (IsShellMode && ShellModeIllegalFunctions.Contains(valueName))
            {
                return false;
            }

            object valueObj = settingsHashtable[valueName.ToString()];
            // A missing key yields null and a freshly created entry holds an empty string; both
            // count as denied. bool.Parse accepts "True" or "False" in any case and throws
            // FormatException on any other text.
            if (valueObj != null && valueObj.ToString().Length != 0)
            {
                return bool.Parse(valueObj.ToString());
            }
            else
            {
                // Writes the default "False" back so the next Save persists an explicit value for
                // this function.
                settingsHashtable[valueName.ToString()] = false.ToString();
                return false;
            }
        }

        /// <summary>
        /// Создает окно авторизации.
        /// </summary>
        /// <returns></returns>
        public static bool Authentication(bool needOperatorAuth = true)
        {
            // Get rebuilds the table from storage, so the decision below reflects the last saved
            // state and any unsaved SetRight changes in the table are discarded.
            Get();
            // With no operator password configured and the caller not requiring a login, no dialog
            // is shown. When security is on the role switches to Operator, and the call succeeds
            // either way.
            if (!isUseOperatorAuth && !needOperatorAuth)
            {
                if (IsEnable)
                {
                    CurrentRole = UserRole.Operator;
                }
                return true;
            }
            
            // With security on, success depends only on the AuthenticationForm dialog returning
            // OK; with security off, access is granted without any dialog.
            if (isEnable)
            {
                AuthenticationForm authForm = new AuthenticationForm();
                if (authForm.ShowDialog() == DialogResult.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        public static bool AuthenticationMainForm(bool needOperatorAuth = true)
        {
            // Get loads isEnable from storage first, so when security was never enabled the user
            // goes through Identification to set passwords before any login dialog.
            Get();
            bool auth = true;     
            
            if (!isEnable)
            {
                auth = Identification();
            }
            // Runs only if identification succeeded or security was already on; a cancelled
            // identification returns false without a login prompt.
            if(auth)
            {
                auth = Authentication();
            }
             
            return auth;
        }

        /// <summary>
        /// Создает окно идентификации.
        /// </summary>
        /// <returns></returns>
        public static bool Identification()
        {
            // The dialog is seeded with the stored passwords and returns them, possibly edited, in
            // the same fields.
            IdentificationForm identificationForm = new IdentificationForm();
            identificationForm.administratorPassword = GetKey(administratorKey);
            identificationForm.operatorPassword = GetKey(operatorKey);

            if (identificationForm.ShowDialog() == DialogResult.OK)
            {
                // On OK the new passwords replace the stored ones, and security is switched on
                // both in the table and in memory.
                settingsHashtable[operatorKey] = identificationForm.operatorPassword;
                settingsHashtable[administratorKey] = identificationForm.administratorPassword;
                settingsHashtable[secureEnableKey] = true.ToString();
                IsEnable = true;

                // "If isUseOperatorAuth != true then operatorKey.Length = 0;"
                if (identificationForm.operatorPassword.Length != 0)
                {
                    // An empty operator password leaves isUseOperatorAuth unchanged here; Get
                    // recomputes it from the stored password on the next reload.
                    isUseOperatorAuth = true;
                }

                // Persists the passwords, the enable flag and every right currently in the table.
                Save();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Сохранить значения параметров безопасности.
        /// </summary>
        public static void Save()
        {
            // Writes the whole table, function rights included, in one call; ForMonoWork writes
            // through the same call with its own one-key table.
            ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(settingsHashtable);         
        }

        /// <summary>
        /// Получить значения параметров безопасности.
        /// </summary>
        private static void Get()
        {                 
            // Seeding every key first means that any value the read does not supply stays an empty
            // string, which the checks below treat as unset.
            CreateHashtable();         

            ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(ref settingsHashtable);

            // An empty flag leaves isEnable at its in-memory value; otherwise the stored text must
            // be "True" or "False", or bool.Parse throws.
            if (GetKey(secureEnableKey).Length != 0)
            {
                isEnable = bool.Parse(GetKey(secureEnableKey));
            }

            // Operator login counts as in use exactly when a non-empty operator password is
            // stored.
            isUseOperatorAuth = GetKey(operatorKey).Length != 0 ? true : false;   
        }
        /// <summary>
        /// Получить пароль по ключу hash-таблицы.
        /// </summary>
        /// <param name="keyWord">ключ hash-таблицы.</param>
        /// <returns>пароль.</returns>
        internal static string GetKey(string keyWord)
        {
            // Concatenating with string.Empty turns a missing key's null into an empty string, so
            // callers can test Length without a null check; non-string values come back through
            // ToString.
            return settingsHashtable[keyWord] + string.Empty;
        }

        /// <summary>
        /// Установить стандартные значения параметров безопасности.
        /// </summary>
        public static void Restore()
        {
            // The passwords are cleared, while the enable flag is written from the current
            // in-memory value, which the tab control sets to false before calling this; function
            // rights are left as they are.
            settingsHashtable[secureEnableKey] = isEnable.ToString();
            settingsHashtable[operatorKey] = "";
            settingsHashtable[administratorKey] = "";            
            Save();
        }

        /// <summary>
        /// Exits Peldatro Apps "Shell Mode" and start Windows Explorer.
        /// </summary>
        public static void StopShellMode()
        {
            // Clearing the flag first ends the shell-mode denials in GetRight before
            // ProcessTools.LogOffWindows runs.
            IsShellMode = false;
            ProcessTools.LogOffWindows();
        }
    }

    /// <summary>
    /// класс описывает функции монопольной работы.
    /// </summary>
    public static class ForMonoWork
    {
        // ключ в конфигурационном файле.
        private const string monopolyEnableKey = "MonopolyEnable";
        /// <summary>
        /// Scratch table shared by Save and Get; it holds only the monopoly key and is cleared on
        /// every call.
        /// </summary>
        private static Hashtable table = new Hashtable();

        /// <summary>
        /// УСтановитьзначения параметров монопольного доступа.
        /// </summary>
        /// <param name="value">true включить монопольный доступ/false - выключить монопольный доступ. </param>
        public static void Save(bool value)
        {
            table.Clear();
            table.Add(monopolyEnableKey, value.ToString());
            ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(table);
        }

        /// <summary>
        /// Получить значения параметров монопольного доступа.
        /// </summary>
        /// <returns>true - монопольный доступ включен/false - выключен.</returns>
        public static bool Get()
        {
            // Seeding the key with an empty string makes a never-saved setting read as false
            // instead of reaching bool.Parse.
            table.Clear();
            table.Add(monopolyEnableKey, string.Empty);
            ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(ref table);
            string value = table[monopolyEnableKey] +  string.Empty;
            if (value.Length == 0)
            {
                return false;
            }
            else
            {
                return bool.Parse(value);
            }                 
        }
        
        /// <summary>
        /// Start monopol work.
        /// </summary>        
        public static void StartMonopolyWorking()
        {
            // Each entry holds a modifier, a key and whether the Windows key is held;
            // HotKeyCatcher then lets every combination through except these.
            List<HotKey> unallowedkeys = new List<HotKey>();
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.RWin, true);
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.LWin, true);
            AddToUnallowedList(ref unallowedkeys, Keys.Control, Keys.Escape, false);
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.D, true); //Rollup all
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.E, true); //Start Exlorer
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.R, true); //Run...
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.F, true); //Start search
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.M, true); //Minimize All
            AddToUnallowedList(ref unallowedkeys, Keys.None, Keys.Tab, true); //Go to next taskbar item
            AddToUnallowedList(ref unallowedkeys, Keys.Shift, Keys.Tab, true); //Go to previous taskbar item
            AddToUnallowedList(ref unallowedkeys, Keys.Alt, Keys.Tab, false); //Switch between applications
            AddToUnallowedList(ref unallowedkeys, Keys.Shift | Keys.Alt, Keys.Tab, false); //Switch between applications in reverse order
            AddToUnallowedList(ref unallowedkeys, Keys.Control, Keys.Tab, true); //Goto next tabe
            AddToUnallowedList(ref unallowedkeys, Keys.Shift, Keys.Tab, false); //Goto previous tab
            AddToUnallowedList(ref unallowedkeys, Keys.Alt, Keys.Escape, false); //Switch between applications directly
            AddToUnallowedList(ref unallowedkeys, Keys.Shift | Keys.Control, Keys.Escape, false); //Start task manager
            AddToUnallowedList(ref unallowedkeys, Keys.Control, Keys.T, false); //Reopen tab
            AddToUnallowedList(ref unallowedkeys, Keys.Control, Keys.D, false); //Reload tab
            // Hotkey blocking is installed before the taskbar and Task Manager are hidden;
            // StopMonopolyWorking undoes the same three steps.
            HotKeyCatcher.AllowAllButUnallowed(unallowedkeys);
            ProcessTools.HideTaskManager();
            ProcessTools.HideTaskBar();
        }
        
        /// <summary>
        /// Stop monopol work.
        /// </summary>        
        public static void StopMonopolyWorking()
        {
            HotKeyCatcher.StopCathHotKey();
            ProcessTools.KillTaskManager();
            ProcessTools.ShowTaskBar();
        }

        private static void AddToUnallowedList(ref List<HotKey> list,
            Keys modifier,
            Keys pressed,
            bool winPressed)
        {
            list.Add(new HotKey(modifier, pressed, winPressed));
        }

        /// <summary>
        /// Check Monopol work.
        /// </summary>    
        public static void CheckMonopolyWorking()
        {
            // Acts only when the stored monopoly flag is on. The Operator role, and SuperUser,
            // which shares its value, gets the restrictions, while any other role has them lifted.
            // When the flag is off, nothing is started or stopped.
            bool isMonopolyEnable = Get();
            if (isMonopolyEnable)
            {
                if (SecuritySettings.CurrentRole == UserRole.Operator)
                {
                    StartMonopolyWorking();
                    return;
                }

                StopMonopolyWorking();
            }
        }
    }


}
