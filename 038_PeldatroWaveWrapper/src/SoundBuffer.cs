using log4net;
using Microsoft.DirectX.DirectSound;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Peldatro.WaveWrapper
{
	/// <summary>
	/// Плеер звука на основе DirecrX SDK.
	/// </summary>
	internal class SoundBuffer : IDisposable
	{
		/// <summary>
		/// Private helper types below model per-area write timestamps so the silence thread skips
		/// sectors that still hold fresh audio.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(SoundBuffer));

		/// <summary>
		/// Структура для фиксирования информации о времени последней записи в буфер.
		/// </summary>
		private struct LastWriteBufferAreas
		{
			/// <summary>
			/// Частота дискретизации.
			/// </summary>
			private int samplesPerSecond;

			private short bitsPerSample;

			/// <summary>
			/// Регитсрируемые применения записи на указанные зоны.
			/// </summary>
			private List<WriteBufferArea> bufferAreas;

			/// <summary>
			/// Создает об'ект структуры.
			/// </summary>
			/// <param name="samplesPerSecond">Частота дискретизации.</param>
			/// <param name="bitsPerSample">Количество бит на отсчет.</param>
			public LastWriteBufferAreas(int samplesPerSecond, short bitsPerSample)
			{
				this.samplesPerSecond = samplesPerSecond;
				this.bitsPerSample = bitsPerSample;
				this.bufferAreas = new List<WriteBufferArea>();
			}

			public void Clear()
			{
				lock (bufferAreas) {
					bufferAreas.Clear();
				}
			}

			public void AddArea(WriteBufferArea bufferArea)
			{
				lock (bufferAreas) {
					bufferAreas.Add(bufferArea);
				}
			}

			public bool IsAreaDirty(int position, DateTime timeTag)
			{
				WriteBufferArea bufferArea = null;
				lock (bufferAreas) {
					foreach (WriteBufferArea area in bufferAreas) {
						if (position >= area.lowBound && position <= area.highBound) {
							bufferArea = area;
							break;
						}
					}
				}
				if (bufferArea == null) {
					return true;
				}

				// Byte offset into the area becomes a sample index, e.g. 3200 bytes at 16 bits
				// gives 1600 samples; 1600 * 1000 / 16000 Hz gives 100 ms after the area's write
				// time.
				int bitsPosition = (int)((position - bufferArea.lowBound) * 8.0f / bitsPerSample);
				int msOffset = (int)(bitsPosition * 1000f / samplesPerSecond);

				// Dirty means playback has already passed that point since it was written;
				// positions outside every area count as dirty.
				return bufferArea.timeTag.AddMilliseconds(msOffset) < timeTag;
			}
		}

		/// <summary>
		/// Класс для описания применения записи в зону аудио буфера.
		/// </summary>
		private class WriteBufferArea
		{
			public int lowBound;
			public int highBound;
			public DateTime timeTag;

			public WriteBufferArea(int lowBound, int highBound, DateTime timeTag)
			{
				this.lowBound = lowBound;
				this.highBound = highBound;
				this.timeTag = timeTag;
			}
		}

		/// <summary>
		/// Количество секторов, на которое делим буфер для своевременного реагирования на
		/// срабатывания событий воспроизведения звука и записи нового аудио фрейма для воспроизведения
		/// в буфере аудио устройства.
		/// </summary>
		private const int numberOfSectorsInBuffer = 64;

		private Device device;

		private SecondaryBuffer buffer;

		private int bufferLength;

		private int samplesPerSecond;

		private int bufferWritePosition = -1;

		/// <summary>
		/// Размер сектора буфера в байтах.
		/// </summary>
		private int sectorSize;

		/// <summary>
		/// Массив для фиксированного разбиения буфера.
		/// </summary>
		private BufferPositionNotify[] notificationPositionArray;

		/// <summary>
		/// Массив событий для обработки обращения к сектору буфера.
		/// </summary>
		private AutoResetEvent[] notificationEvents;

		/// <summary>
		/// Обработчик событий обращения к зонам буфера.
		/// </summary>
		private Notify notifier;

		/// <summary>
		/// Starts signalled so the first waiter passes; acts as a binary lock between Reset and
		/// writers.
		/// </summary>
		private AutoResetEvent bufferAccessible = new AutoResetEvent(true);

		private Thread silenceWriteThread;

		/// <summary>
		/// Время последней записи в соответствующие зоны буфера.
		/// </summary>
		private LastWriteBufferAreas lastWriteBufferAreas;

		public int Volume
		{
			get { return buffer != null ? buffer.Volume : DirectSoundPlayer.VolumeMin; }
			set
			{
				if (buffer != null) {
					buffer.Volume = value;
				}
			}
		}

		/// <summary>
		/// Количество каналов аудио.
		/// </summary>
		private int channels = 1;

		/// <summary>
		/// Создает экземпляр SoundBuffer.
		/// </summary>
		/// <param name="device">Устройство воспроизведения.</param>
		/// <param name="samplesPerSecond">Частота дискретизации.</param>
		/// <param name="channels">Количество каналов аудио, 1 — моно, 2 — стерео.</param>
		public SoundBuffer(Device device, int samplesPerSecond, int channels = 1)
		{
			this.device = device;
			this.samplesPerSecond = samplesPerSecond;
			this.channels = channels;
			this.InitBuffer();

			silenceWriteThread = new Thread(WriteSilence);
			silenceWriteThread.Name = "запись тишины в аудиобуфер";
			silenceWriteThread.Start();
			// The silence thread starts before playback so no sector notification is missed.
			buffer.Play(0, BufferPlayFlags.Looping);
		}

		/// <summary>
		/// Инициализирует параметры для работы буфера аудиоустройства.
		/// </summary>
		private void InitBuffer()
		{
			WaveFormat fmt = new WaveFormat();
			fmt.FormatTag = WaveFormatTag.Pcm;
			fmt.Channels = (short)channels;
			fmt.SamplesPerSecond = samplesPerSecond;
			fmt.BitsPerSample = 16;
			fmt.BlockAlign = (short)(fmt.Channels * (fmt.BitsPerSample / 8));
			fmt.AverageBytesPerSecond = fmt.SamplesPerSecond * fmt.BlockAlign;

			// Two seconds of audio, e.g. 16000 Hz mono 16-bit: 32000 B/s * 2 = 64000 bytes, 1000
			// bytes per sector.
			bufferLength = fmt.AverageBytesPerSecond * 2;
			// Если длина буфера меняется при создании объекта SecondaryBuffer,
			// то на это количество будет смещаться время последней записи,
			// чтобы буфер нормально утилизировался. sectorSize - Вычислить, округляя в большую сторону.
			sectorSize = (int)Math.Ceiling((double)bufferLength / numberOfSectorsInBuffer);
			// Rounding sectorSize up keeps 64 equal sectors; e.g. 11025 Hz mono gives 44100 bytes,
			// sector 690, buffer grows to 44160.
			if (sectorSize * numberOfSectorsInBuffer != bufferLength) {
				// За счет округления до следующего сектора длина может изменится.
				bufferLength = sectorSize * numberOfSectorsInBuffer;
			}

			// Установка параметров по умолчанию для создания буфера.
			BufferDescription bufferDescription = new BufferDescription(fmt);
			// Установка длины буфера.
			bufferDescription.BufferBytes = bufferLength;
			// Установка признака возможности определения текущей позиции проигрывания.
			bufferDescription.CanGetCurrentPosition = true;
			// Установка признака обработки событий об обращении к секторам буфера.
			bufferDescription.ControlPositionNotify = true;
			// Установка признака управления громкостью звука.
			bufferDescription.ControlVolume = true;
			// Установка признака того, что созданный буфер живет всегда, т.е. не не зависит от аппликации.
			bufferDescription.GlobalFocus = true;

			// Создает экземпляр буфера аудиоустройства на основании заданных параметров.
			buffer = new SecondaryBuffer(bufferDescription, this.device);

			notificationPositionArray = new BufferPositionNotify[numberOfSectorsInBuffer];
			notificationEvents = new AutoResetEvent[numberOfSectorsInBuffer];
			for (int i = 0; i < numberOfSectorsInBuffer; i++) {
				// Инициализация параметров для обработки событий об обращении к секторам буфера.
				// Смещение вычисляется как номер сектора, умноженный на его размер и
				// уменьшенный на 1 байт, так как в случае, когда Offset равен смещению
				// соответствующему размеру сектора, после наступления события
				// текущая позиция воспроизведения может находиться в этом секторе.
				notificationPositionArray[i].Offset = ((i + 1) * sectorSize) - 1;
				// One event per sector lets WaitAny's index map directly to a sector start: index
				// * sectorSize.
				notificationEvents[i] = new AutoResetEvent(false);
				// Хэндлер будет ждать установки события на дескрипторе, до тех пор,
				// пока предыдущий обработчик не освободит его.
				notificationPositionArray[i].EventNotifyHandle = notificationEvents[i].SafeWaitHandle.DangerousGetHandle();
			}

			// Включение обработчика событий для обращений к буферу аудиоустройства
			// с указанными параметрами.
			notifier = new Notify(buffer);
			// Notification positions must be set before the buffer starts playing, which the
			// constructor does only after InitBuffer.
			notifier.SetNotificationPositions(notificationPositionArray, numberOfSectorsInBuffer);

			this.lastWriteBufferAreas = new LastWriteBufferAreas(fmt.SamplesPerSecond, fmt.BitsPerSample);
		}

		/// <summary>
		/// Очищает звуковой буфер для их проигрывания.
		/// </summary>
		public void Reset()
		{
			try {
				// Waits at most 5 s; on timeout the reset still proceeds without exclusive access.
				bufferAccessible.WaitOne(5000, true);
				buffer.Stop();
				try {
					buffer.Write(0, new byte[buffer.Caps.BufferBytes], LockFlag.None);
				}
				catch { }
				bufferWritePosition = -1;
				buffer.Play(0, BufferPlayFlags.Looping);
			}
			finally {
				bufferAccessible.Set();
			}
		}

		/// <summary>
		/// Записывает аудио фрейм в буфер для проигрывания.
		/// </summary>
		/// <param name="frame">Фрейм аудио.</param>
		/// <param name="frameLength">Реальная длина аудио фрейма.</param>
		public void PlayFrame(byte[] frame, int frameLength)
		{
			try {
				if (buffer.Status.BufferLost) {
					// Если буфер потерян, попробовать его восстановить.
					buffer.Restore();
				}
				// Буфер восстановлен, то есть пишем в него.
				// Не заблокирован, поэтому можно писать.
				this.lastWriteBufferAreas.Clear();

				// Следующая позиция записи проигрываемого аудио фрейма.
				int nextWritePosition = buffer.PlayPosition;
				// Текущая позиция запси аудио данных.
				int currentWritePosition = buffer.WritePosition;

				// Если стартовая позиция записи сдвинулась вперед относительно позиции проигрывания, - значит поток проигрывания задерживается.
				// Тогда стартовую позицию записи следует выровнять по положению позиции чтения.
				if (bufferWritePosition == -1 || (nextWritePosition <= currentWritePosition
						? (bufferWritePosition >= nextWritePosition && bufferWritePosition <= currentWritePosition)
						: (bufferWritePosition >= nextWritePosition || bufferWritePosition <= currentWritePosition))) {
					bufferWritePosition = currentWritePosition;
				}

				if (frame.Length == frameLength) { // Длина фрейма равна размеру аудио данных в нем.
					buffer.Write(bufferWritePosition, frame, LockFlag.None);
				}
				else { // Длина фрейма больше размера аудио данных в нем.
					// Only the first frameLength bytes are valid audio, so a trimmed copy is
					// written.
					byte[] audio = new byte[frameLength];
					Buffer.BlockCopy(frame, 0, audio, 0, frameLength);
					buffer.Write(bufferWritePosition, audio, LockFlag.None);
				}
				bufferWritePosition += frameLength;
				// Wraps the cursor modulo the rounded buffer length; the device write splits a
				// write that crosses the end.
				bufferWritePosition %= bufferLength;
			}
			catch {
			}
		}

		/// <summary>
		/// Записывает нулевые значения в пройденные зоны буфера.
		/// </summary>
		private void WriteSilence()
		{
			byte[] sector = new byte[sectorSize];
			while (true) {
				// Blocks until the play cursor crosses a sector end, then targets the start of
				// that sector.
				int position = WaitHandle.WaitAny(notificationEvents) * sectorSize;
				DateTime timeTag = DateTime.Now;
				try {
					if (this.lastWriteBufferAreas.IsAreaDirty(position, timeTag)) {
						buffer.Write(position, sector, LockFlag.None);
					}
				}
				catch {
					// Any write failure, including after the buffer is disposed, ends the thread.
					break;
				}
			}
		}

		/// <summary>
		/// Освобождает занятые ресурсы.
		/// </summary>
		public void Dispose()
		{
			if (silenceWriteThread != null) {
				try {
					// Abort also interrupts a thread blocked in WaitAny; the thread is stopped
					// before the buffer it writes to is released.
					silenceWriteThread.Abort();
				}
				finally {
					silenceWriteThread = null;
				}
			}
			if (buffer != null) {
				try {
					try {
						buffer.Stop();
						buffer.Dispose();
					}
					catch { }
				}
				finally {
					buffer = null;
				}
			}
			if (notifier != null) {
				try {
					notifier.Dispose();
				}
				finally {
					notifier = null;
				}
			}

			lastWriteBufferAreas.Clear();
		}
	}
}
