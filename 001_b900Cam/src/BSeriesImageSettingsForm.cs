/*
 * Lets the user edit a camera's image parameters and pushes them to the camera while the dialog is
 * open. Load reads the camera's options into initImageSettings and clones them into
 * currentImageSettings. initControls then copies that clone into nine trackbar/NUD pairs.
 * track_ValueChanged and num_ValueChanged keep each pair in step, write the new value into
 * currentImageSettings and set valuesChanged. A timer running on the UI thread sends
 * currentImageSettings through the base form's OnSaveSettingsNeeded once trackbar moves pause; on
 * closing, OK sends any unsent edit, while any other result sends initImageSettings back if a
 * field differs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro;
using Peldatro.Camera;
using System.Timers;
using Peldatro.AudioVideoFormats;


namespace b900Cam
{
    /// <summary>
    /// Форма, позволяющая осуществлять удаленные настройки параметров изоражения мегапиксельной камере
    /// (яркость, контрастность, насыщенность и четкость изображения)
    /// </summary>
    internal partial class BSeriesImageSettingsForm : BaseDeviceSettingsForm
    {
        /// <summary>
        /// Serves both as the timer period and as the quiet time that must follow the last trackbar
        /// move before a tick sends settings: 200 ms each.
        /// </summary>
        private const int timerInterval = 200;

        private DateTime lastChangeTime;            /// время изменения настроек
        private System.Timers.Timer updateImageSettingsTimer; /// таймер для класса базовой формы параметров камера
        /// <summary>
        /// Upper bound applied to every trackbar and NUD after initControls has loaded the values;
        /// it defaults to 100 through the constructor.
        /// </summary>
        private int maxValueParam;

        
        private b900Cam.Support.ImageOptionsStandart imageOptionsSupport = null;      /// поддержка параметров изображения

        /// <summary>
        /// Supplies the initial and default settings and the conString used in error reports; in
        /// this form, saving goes through OnSaveSettingsNeeded rather than through this field.
        /// </summary>
        private Peldatro.Camera.IAMCamera camera;

        private BSeriesImageOptions initImageSettings;     /// настройки изображения камеры
        private BSeriesImageOptions currentImageSettings;  /// текущие (измененные) настройки изображения камеры

        /// <summary>
        /// While true, the change handlers still copy values into currentImageSettings, but they
        /// neither enable the default button nor mark the settings as changed.
        /// </summary>
        private bool initMode;                      /// Флаг, что режим инициализации формы
        /// <summary>
        /// Set by a user edit and cleared only when a timer-driven save reports success, so a
        /// failed send is retried on later ticks; it also decides whether OK sends anything.
        /// </summary>
        private bool valuesChanged;
        /// <summary>
        /// Guard flags. trackValueSet makes track_ValueChanged ignore changes the code itself makes
        /// to a trackbar, and numValueSet does the same for NUDs, which stops the two handlers from
        /// calling each other back.
        /// </summary>
        private bool trackValueSet;
        private bool numValueSet;

        /// <summary>
        /// Конструктор формы
        /// </summary>
        /// <param name="camera">ссылка на камеру</param>
        /// <param name="imageOptionsSupport">поддержка параметров изображения</param>
        /// <param name="maxValueParam">максимальное значение параметров</param>
        public BSeriesImageSettingsForm(IAMCamera camera,b900Cam.Support.ImageOptionsStandart imageOptionsSupport, int maxValueParam = 100)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("camera");
            }

            if (imageOptionsSupport == null)
            {
                throw new ArgumentNullException("imageOptionsSupport");
            }

            InitializeComponent();
            
            this.Icon = OEMResources.Items.FormIcon;

            this.camera = camera;

            this.imageOptionsSupport = imageOptionsSupport;

            this.maxValueParam = maxValueParam;
            

            this.initMode = false;
            this.valuesChanged = false;
            this.trackValueSet = false;
            this.numValueSet = false;
            // MinValue means no trackbar move has happened yet, so the first tick is not held
            // back.
            this.lastChangeTime = DateTime.MinValue;
            // The timer is built here but started only in Load, so nothing is sent before the
            // camera's settings have been read.
            this.updateImageSettingsTimer = new System.Timers.Timer();
            this.updateImageSettingsTimer.Interval = timerInterval;
            this.updateImageSettingsTimer.Elapsed += new ElapsedEventHandler(updateImageSettingsTimer_Elapsed);
            // Marshals Elapsed onto the form's UI thread, so the tick handler can read fields and
            // controls that the ValueChanged handlers change without racing them.
            this.updateImageSettingsTimer.SynchronizingObject = this;
        }

        /// <summary>
        /// Регулируем доступность элементов управления в зависимости от ReadOnly
        /// </summary>
        private void regulateReadOnlyControls()
        {
            // OK and Cancel stay enabled, so a read-only form can still be closed; the save and
            // rollback paths return early when ReadOnly is set.
            this.brightnessPanel.Enabled = !this.ReadOnly;
            this.contrastPanel.Enabled = !this.ReadOnly;
            this.saturationPanel.Enabled = !this.ReadOnly;
            this.acutancePanel.Enabled = !this.ReadOnly;
            this.wbRedPanel.Enabled = !this.ReadOnly;
            this.wbGreenPanel.Enabled = !this.ReadOnly;
            this.wbBluePanel.Enabled = !this.ReadOnly;
            this.gammaPanel.Enabled = !this.ReadOnly;
            this.huePanel.Enabled = !this.ReadOnly;
            this.defaultButton.Enabled = !this.ReadOnly;
        }
        
        /// <summary>
        /// выполняет функции по инициализации строковой части формы
        /// </summary>
        private void initControls()
        {
            // Raising both guards makes each ValueChanged fired below return at once, so loading
            // values does not count as a user edit.
            numValueSet = trackValueSet = true;

            // A repeated call finds the range already narrowed, so it is widened to the byte range
            // first.
            brightnessNUD.Maximum = (brightnessTrackBar.Maximum = byte.MaxValue);
            contrastNUD.Maximum = (contrastTrackBar.Maximum = byte.MaxValue);
            saturationNUD.Maximum = (saturationTrackBar.Maximum = byte.MaxValue);
            acutanceNUD.Maximum = (acutanceTrackBar.Maximum = byte.MaxValue);
            wbRedNUD.Maximum = (wbRedTrackBar.Maximum = byte.MaxValue);
            wbGreenNUD.Maximum = (wbGreenTrackBar.Maximum = byte.MaxValue);
            wbBlueNUD.Maximum = (wbBlueTrackBar.Maximum = byte.MaxValue);
            gammaNUD.Maximum = (gammaTrackBar.Maximum = byte.MaxValue);
            hueNUD.Maximum = (hueTrackBar.Maximum = byte.MaxValue);
            
            // The right-hand assignment runs first: the trackbar gets the byte, then the NUD gets
            // the same value converted to decimal.
            brightnessNUD.Value = brightnessTrackBar.Value = currentImageSettings.Brightness;
            contrastNUD.Value = contrastTrackBar.Value = currentImageSettings.Contrast;
            saturationNUD.Value = saturationTrackBar.Value = currentImageSettings.Saturation;
            acutanceNUD.Value = acutanceTrackBar.Value = currentImageSettings.Acutance;
            wbRedNUD.Value = wbRedTrackBar.Value = currentImageSettings.WBRed;
            wbGreenNUD.Value = wbGreenTrackBar.Value = currentImageSettings.WBGreen;
            wbBlueNUD.Value = wbBlueTrackBar.Value = currentImageSettings.WBBlue;
            gammaNUD.Value = gammaTrackBar.Value = currentImageSettings.Gamma;
            hueNUD.Value = hueTrackBar.Value = currentImageSettings.Hue;

            numValueSet = trackValueSet = false;

            // Values are assigned above while the maximum of 255 holds, so any byte
            // fits. Assigning a Value above Maximum throws in both controls, so the range is
            // narrowed only afterwards.
            brightnessNUD.Maximum = (brightnessTrackBar.Maximum = this.maxValueParam);
            contrastNUD.Maximum = (contrastTrackBar.Maximum = this.maxValueParam);
            saturationNUD.Maximum = (saturationTrackBar.Maximum = this.maxValueParam);
            acutanceNUD.Maximum = (acutanceTrackBar.Maximum = this.maxValueParam);
            wbRedNUD.Maximum = (wbRedTrackBar.Maximum = this.maxValueParam);
            wbGreenNUD.Maximum = (wbGreenTrackBar.Maximum = this.maxValueParam);
            wbBlueNUD.Maximum = (wbBlueTrackBar.Maximum = this.maxValueParam);
            gammaNUD.Maximum = (gammaTrackBar.Maximum = this.maxValueParam);
            hueNUD.Maximum = (hueTrackBar.Maximum = this.maxValueParam);

            // A pair whose option the camera lacks is hidden but still loaded, so its value in
            // currentImageSettings is carried along unchanged.
            brightnessPanel.Visible = imageOptionsSupport.BrightnessSupported;
            contrastPanel.Visible = imageOptionsSupport.ContrastSupported;
            saturationPanel.Visible = imageOptionsSupport.SaturationSupported;
            acutancePanel.Visible = imageOptionsSupport.AcutanceSupported;//ACUTANCE
            wbRedPanel.Visible = imageOptionsSupport.WBRedSupported;
            wbGreenPanel.Visible = imageOptionsSupport.WBGreenSupported;
            wbBluePanel.Visible = imageOptionsSupport.WBBlueSupported;
            gammaPanel.Visible = imageOptionsSupport.GammaSupported;
            huePanel.Visible = imageOptionsSupport.HueSupported;
        }


        /// <summary>
        /// Метод, сохраняющий настройки изображания
        /// </summary>
        private void saveImageOptions()
        {
            if (this.ReadOnly)
            {
                return;
            }

            // A successful timer tick clears valuesChanged, so pressing OK right after such a tick
            // sends nothing more.
            if (valuesChanged)
            {                
                OnSaveSettingsNeeded(currentImageSettings, SettingsCategory.ImageSettings);
            }
        }

        /// <summary>
        /// Метод, выполняющий обратный откат настроек
        /// </summary>
        private void rollBackImageOptions()
        {
            if (this.ReadOnly)
            {
                return;
            }

            try
            {
                // One or both copies stay null when Load failed before cloning, because Load then
                // closes the form and this rollback runs from FormClosing.
                if (initImageSettings != null && currentImageSettings != null)
                {
                    // Compares all nine fields and sends initImageSettings only if one differs.
                    // For example, brightness edited from 50 to 70 sends the initial settings with
                    // 50.
                    if (initImageSettings.Brightness != currentImageSettings.Brightness || initImageSettings.Contrast != currentImageSettings.Contrast
                        || initImageSettings.Saturation != currentImageSettings.Saturation || initImageSettings.Acutance != currentImageSettings.Acutance
                        || initImageSettings.WBRed != currentImageSettings.WBRed || initImageSettings.WBBlue != currentImageSettings.WBBlue
                        || initImageSettings.WBGreen != currentImageSettings.WBGreen || initImageSettings.Gamma != currentImageSettings.Gamma
                        || initImageSettings.Hue != currentImageSettings.Hue)
                    {
                        OnSaveSettingsNeeded(initImageSettings, SettingsCategory.ImageSettings);
                    }
                }
            }
            catch (Exception ex) //Log that error!!!
            {
                // Failures are wrapped with the conString and the category name and then
                // published, instead of propagating out of FormClosing.
                ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
            }
        }

        /// <summary>
        /// Метод, позволяющий установить настройки по умолчанию
        /// </summary>
        private void defaultImageOptions()
        {
            if (this.ReadOnly)
            {
                return;
            }

            try
            {
                // The camera call returns the defaults as an object; a result of another type
                // becomes null through as and is reported the same way as a missing one.
                currentImageSettings = camera.SetDefaultImageSet() as BSeriesImageOptions;

                if (currentImageSettings == null)
                {
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", "");
                }

                // The button stays disabled until the next user edit re-enables it; initControls
                // reloads every control with its guard flags raised.
                this.defaultButton.Enabled = false;
                this.initControls();
            }
            catch (Exception ex)
            {
                // Published without wrapping, and the form stays open.
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Обработчик события загрузки формы, осуществляющий получение и отображение настроек изображения
        /// </summary>
        private void megapixelImageSettingsForm_Load(object sender, EventArgs e)
        {
            try
            {
                // A result of another type becomes null through as and is reported below.
                initImageSettings = camera.GetImageOptions() as BSeriesImageOptions;

                if (initImageSettings == null)
                {
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", "");
                }

                // The clone is the working copy that the handlers edit, while initImageSettings is
                // kept for rollback.
                currentImageSettings = (BSeriesImageOptions)initImageSettings.Clone();

                this.initControls();
                this.regulateReadOnlyControls();
                // The timer runs only for editable forms, so a read-only form never sends settings
                // from a tick.
                if (!this.ReadOnly)
                {
                    this.updateImageSettingsTimer.Start();
                }

            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                // Closing from Load runs FormClosing, whose rollback skips the null settings.
                this.Close();
            }
        }


        /// <summary>
        /// Обработчик события закрытия формы, проверяющий изменились ли настройки
        /// </summary>
        private void megapixelImageSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopped first so no tick can send currentImageSettings after the save or rollback
            // below.
            this.updateImageSettingsTimer.Stop();
            // OK comes from okButton's DialogResult; any other result, including Cancel or Esc
            // through CancelButton, takes the rollback path.
            if (this.DialogResult == DialogResult.OK)
            {
                saveImageOptions();
            }
            else
            {
                rollBackImageOptions();
            }
        }

        /// <summary>
        /// Обработчик события изменения в NUD парамтеров
        /// </summary>
        private void num_ValueChanged(object sender, EventArgs e)
        {
            if (numValueSet)
            {
                return;
            }

            NumericUpDown num = sender as NumericUpDown;
            if (num == null || num.Tag == null)
            {
                return;
            }

            // Unlike track_ValueChanged, this does not update lastChangeTime, so a NUD edit is
            // sent at the next tick without waiting for a quiet period.
            if (!initMode)
            {
                this.defaultButton.Enabled = true;
                this.valuesChanged = true;
            }

            // Raised while the trackbar is set, so the trackbar's ValueChanged returns early
            // instead of writing back into this NUD.
            this.trackValueSet = true;
            // Tags match those set in the designer; an unknown tag changes nothing, but the guard
            // flag is still cleared below.
            switch (num.Tag.ToString())
            {
                case "brightness":
                    this.brightnessTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Brightness = (byte)num.Value;
                    break;
                case "contrast":
                    this.contrastTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Contrast = (byte)num.Value;
                    break;
                case "saturation":
                    this.saturationTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Saturation = (byte)num.Value;
                    break;
                case "acutance":
                    this.acutanceTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Acutance = (byte)num.Value;
                    break;
                case "wbRed":
                    this.wbRedTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.WBRed = (byte)num.Value;
                    break;
                case "wbGreen":
                    this.wbGreenTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.WBGreen = (byte)num.Value;
                    break;
                case "wbBlue":
                    this.wbBlueTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.WBBlue = (byte)num.Value;
                    break;
                case "gamma":
                    this.gammaTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Gamma = (byte)num.Value;
                    break;
                case "hue":
                    this.hueTrackBar.Value = (int)num.Value;
                    this.currentImageSettings.Hue = (byte)num.Value;
                    break;
                default:
                    break;
            }
            this.trackValueSet = false;
        }

        /// <summary>
        /// Обработчик события изменения значения в тракбарах
        /// </summary>
        private void track_ValueChanged(object sender, EventArgs e)
        {
            if (trackValueSet)
            {
                return;
            }

            TrackBar track = sender as TrackBar;
            if (track == null || track.Tag == null)
            {
                return;
            }

            if (!initMode)
            {
                this.defaultButton.Enabled = true;
                this.valuesChanged = true;
                // Records the moment of the move so the timer waits until 200 ms pass without
                // another one, since dragging a trackbar raises many changes in a row.
                this.lastChangeTime = DateTime.Now;
            }

            // Raised while the NUD is set, so num_ValueChanged returns early instead of writing
            // back into this trackbar.
            this.numValueSet = true;
            switch (track.Tag.ToString())
            {
                case "brightness":
                    this.brightnessNUD.Value = track.Value;
                    this.currentImageSettings.Brightness = (byte)track.Value;
                    break;
                case "contrast":
                    this.contrastNUD.Value = track.Value;
                    this.currentImageSettings.Contrast = (byte)track.Value;
                    break;
                case "saturation":
                    this.saturationNUD.Value = track.Value;
                    this.currentImageSettings.Saturation = (byte)track.Value;
                    break;
                case "acutance":
                    this.acutanceNUD.Value = track.Value;
                    this.currentImageSettings.Acutance = (byte)track.Value;
                    break;
                case "wbRed":
                    this.wbRedNUD.Value = track.Value;
                    this.currentImageSettings.WBRed = (byte)track.Value;
                    break;
                case "wbGreen":
                    this.wbGreenNUD.Value = track.Value;
                    this.currentImageSettings.WBGreen = (byte)track.Value;
                    break;
                case "wbBlue":
                    this.wbBlueNUD.Value = track.Value;
                    this.currentImageSettings.WBBlue = (byte)track.Value;
                    break;
                case "gamma":
                    this.gammaNUD.Value = track.Value;
                    this.currentImageSettings.Gamma = (byte)track.Value;
                    break;
                case "hue":
                    this.hueNUD.Value = track.Value;
                    this.currentImageSettings.Hue = (byte)track.Value;
                    break;
                default:
                    break;
            }
            this.numValueSet = false;
        }

        /// <summary>
        /// Обработчик события по таймером
        /// </summary>
        private void updateImageSettingsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped at once so ticks cannot pile up while a save is running; the finally block
            // restarts it on every path, including the early return below.
            updateImageSettingsTimer.Stop();
            try
            {
                // Debounce. With a move at t = 0, a tick at 150 ms gives 150 < 200 and returns;
                // the restarted timer fires about 200 ms later, at 350 ms, and that tick sends.
                if (DateTime.Now - lastChangeTime < new TimeSpan(0, 0, 0, 0, timerInterval) )
                {
                    return;
                }
                if (valuesChanged)
                {
                    // valuesChanged is cleared only if the base form reports success; a false
                    // result leaves it set so the next tick tries again.
                    if (OnSaveSettingsNeeded(currentImageSettings, SettingsCategory.ImageSettings))
                    {
                        valuesChanged = false;
                    }
                }
            }
            catch (Exception ex) //Log that error!!!
            {
                ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
            }
            finally
            {
                updateImageSettingsTimer.Start();
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки DEFAULT
        /// </summary>
        private void defaultButton_Click(object sender, EventArgs e)
        {
            // The button is disabled right after use and re-enabled by any later edit.
            this.defaultImageOptions();
        }

    }
}
