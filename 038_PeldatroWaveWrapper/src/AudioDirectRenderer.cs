using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Peldatro.WaveWrapper
{
	/// <summary>
	/// Process-wide singleton: one renderer follows whichever window was last bound, and its
	/// players are rebuilt when that window changes.
	/// </summary>
	public class AudioDirectRenderer
	{
		private static AudioDirectRenderer instance;

		/// <summary>
		/// Boxed bool so it can serve as a lock target; assigning true/false replaces the box, so
		/// lock(isDisposed) may lock a different object than a concurrent caller holds.
		/// </summary>
		private object isDisposed = false;

		private IntPtr hWnd = IntPtr.Zero;

		/// <summary>
		/// Окно воспроизведения.
		/// </summary>
		private IntPtr HWnd { get { return hWnd; }
			// Moves the FormClosed subscription from the old window to the new one, so only the
			// current form's closing disposes the players.
			set {
				Control parent = Control.FromHandle(hWnd);
				if (parent is Form) {
					((Form)parent).FormClosed -= new FormClosedEventHandler(FormClosed);
				}

				parent = Control.FromHandle(value);
				if (parent is Form) {
					((Form)parent).FormClosed += new FormClosedEventHandler(FormClosed);
				}

				hWnd = value;
				// Every assignment is pushed, including repeats, so ResetPlayWnd can walk back
				// through earlier windows.
				hWnds.Push(hWnd);
			}
		}

		/// <summary>
		/// Плееры воспроизведения звука из аудио потоков, разделенные по параметрам (samplesPerSecond:channels).
		/// </summary>
		private Dictionary<int, DirectSoundPlayer> soundPlayers = new Dictionary<int, DirectSoundPlayer>();

		/// <summary>
		/// Текущий уровень громкости звука в децибелах.
		/// </summary>
		private int volume = DirectSoundPlayer.VolumeMin;

		/// <summary>
		/// Громкоть звука в децибелах.
		/// </summary>
		public int Volume
		{
			get { return volume; }
			set { volume = value; }
		}

		/// <summary>
		/// Минимальное значение уровня громкости в децибелах.
		/// </summary>
		public int VolumeMin
		{
			get { return DirectSoundPlayer.VolumeMin; }
		}

		/// <summary>
		/// Максимальное значение уровня громкости в децибелах.
		/// </summary>
		public int VolumeMax
		{
			get { return DirectSoundPlayer.VolumeMax; }
		}

		private Stack<IntPtr> hWnds = new Stack<IntPtr>();

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="hWnd">Хэндлер окна главной формы.</param>
		private AudioDirectRenderer(IntPtr hWnd)
		{
			HWnd = hWnd;
		}

		/// <summary>
		/// Возвращает экземпляр класса, который родствен форме с указанным hWnd.
		/// </summary>
		/// <param name="hWnd">Хэндлер окна главной формы.</param>
		/// <returns>Экземпляр класса.</returns>
		public static AudioDirectRenderer GetInstance(IntPtr hWnd)
		{
			if (hWnd == IntPtr.Zero) {
				throw new CannotBindAudioDirectRenderToZerroHandlerException();
			}
			if (instance == null) {
				instance = new AudioDirectRenderer(hWnd);
			}
			else if (hWnd != instance.hWnd) {
				instance.SetPlayWnd(hWnd);
			}
			// A renderer disposed by a closed form is revived here; its player dictionary was
			// cleared, so players are recreated lazily on the next Sound call.
			if ((bool)instance.isDisposed) {
				instance.isDisposed = false;
			}
			return instance;
		}

		/// <summary>
		/// Устанавливает предыдущее значение окна, на которое производится отображение.
		/// </summary>
		/// <returns>true, если окно установлено.</returns>
		public bool ResetPlayWnd()
		{
			if (hWnds.Count == 0) {
				return false;
			}
			IntPtr hWnd = IntPtr.Zero;
			// Pops until a handle that still maps to a live Control is found; handles of closed
			// windows are discarded on the way.
			while (hWnds.Count > 0) {
				hWnd = hWnds.Pop();
				if (hWnd != this.hWnd && Control.FromHandle(hWnd) != null) {
					break;
				}
			}
			// If every popped handle was dead, the last popped value is still non-zero, so this
			// only returns false when the stack held zero handles or only the current window.
			if (hWnd == IntPtr.Zero || hWnd == this.hWnd) {
				return false;
			}
			SetPlayWnd(hWnd);
			return true;
		}

		/// <summary>
		/// Устанавливает окно, на которое производится отображение.
		/// </summary>
		/// <param name="hWnd">новое окно</param>
		public void SetPlayWnd(IntPtr hWnd)
		{
			if (hWnd == IntPtr.Zero) {
				throw new CannotBindAudioDirectRenderToZerroHandlerException();
			}
			// Players are bound to the old window's handle, so all are disposed and rebuilt on
			// demand for the new window.
			if (this.hWnd != hWnd) {
				HWnd = hWnd;

				lock (soundPlayers) {
					foreach (DirectSoundPlayer soundPlayer in soundPlayers.Values) {
						try {
							soundPlayer.Dispose();
						}
						catch { }
					}
					soundPlayers.Clear();
				}
			}
		}

		private void FormClosed(object sender, FormClosedEventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Звучит.
		/// </summary>
		/// <param name="samplesPerSecond">Частота дискретизации.</param>
		/// <param name="content">Данные для воспроизведения.</param>
		/// <param name="content_length">Длина данных для воспроизведения.</param>
		/// <param name="streamId">Идентификатор потока.</param>
		/// <param name="channels">1 - mono: 2 - stereo.</param>
		public void Sound(int samplesPerSecond, byte[] content, int content_length, short streamId = 0, int channels = 1)
		{
			// Holding the dispose lock across playback keeps Dispose from tearing players down
			// mid-write.
			lock (isDisposed) {
				if ((bool)isDisposed) {
					return;
				}
				lock (soundPlayers) {
					DirectSoundPlayer soundPlayer = GetSoundPlayer(samplesPerSecond, channels);
					if (soundPlayer != null) {
						soundPlayer.PlayFrame(content, content_length, streamId);
					}
				}
			}
		}

		private DirectSoundPlayer GetSoundPlayer(int soughtSamplesPerSecond, int soughtChannels = 1)
		{
			lock (isDisposed) {
				if ((bool)isDisposed) {
					return null;
				}

				DirectSoundPlayer soundPlayer = null;
				// Key packs rate and channels, e.g. 44100 Hz stereo gives 4410002; channel counts
				// of 100 or more would collide with the next rate.
				int soughtKey = soughtSamplesPerSecond * 100 + soughtChannels;
				// Players iterated before the match are muted so only the requested format sounds
				// at the chosen volume; players after it keep their level.
				foreach (int key in soundPlayers.Keys) {
					if (key == soughtKey) {
						soundPlayer = soundPlayers[soughtKey];
						soundPlayer.Volume = volume;
						break;
					}
					else {
						soundPlayers[key].Volume = VolumeMin;
					}
				}
				// A new player starts without the volume applied; it takes effect on the next call
				// that finds it.
				if (soundPlayer == null && this.hWnd != IntPtr.Zero) {
					soundPlayer = new DirectSoundPlayer(hWnd, soughtSamplesPerSecond, soughtChannels);
					soundPlayers.Add(soughtKey, soundPlayer);
				}
				return soundPlayer;
			}
		}

		public void Reset()
		{
			lock (soundPlayers) {
				foreach (DirectSoundPlayer soundPlayer in soundPlayers.Values) {
					if (soundPlayer != null) {
						soundPlayer.Reset();
					}
				}
			}
		}

		private void Dispose()
		{
			lock (isDisposed) {
				if ((bool)isDisposed) {
					return;
				}
				// The flag is set before players are released so Sound and GetSoundPlayer return
				// early during teardown.
				isDisposed = true;
			}
			lock (soundPlayers) {
				foreach (DirectSoundPlayer soundPlayer in soundPlayers.Values) {
					try {
						soundPlayer.Dispose();
					}
					catch { }
				}
				soundPlayers.Clear();
			}
		}
	}
}
