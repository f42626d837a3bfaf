using log4net;
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using System.Collections.Generic;

namespace Peldatro.WaveWrapper
{
	/// <summary>
	/// Плеер звука на основе DirecrX SDK.
	/// </summary>
    public class StaticDirectSoundPlayer
	{
        /// <summary>
        /// Static counterpart of SoundBuffer: one mono buffer for the whole process, shared between
        /// links.
        /// </summary>
        private const int numberOfSectorsInBuffer = 64;

		private static Device device = null;
		private static SecondaryBuffer buffer = null;

		private static bool isInit = false;
		/// <summary>
		/// Количество привязанных устройств воспроизведения.
		/// </summary>
		private static int linkCounter = 0;

		/// <summary>
		/// Фиксированная частота дискретизации звука.
		/// </summary>
		private static int samplesPerSecond = 0;

        /// <summary>
        /// Объект синхронизации подготовки рабочего окружения и непосредственно выполнения операции проигрывания.
        /// </summary>
        private static object operationLockObject = new object();

		private static int bufferLength = 0;

		private static int nextBufferPosition = 0;

		private static AutoResetEvent bufferAccessible = new AutoResetEvent(true);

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
                bufferAreas.Clear();
            }

            public void AddArea(WriteBufferArea bufferArea)
            {
                bufferAreas.Add(bufferArea);
            }

            public bool IsAreaDirty(int position, DateTime timeTag)
            {
                WriteBufferArea bufferArea = null;
                foreach (WriteBufferArea area in bufferAreas)
                {
                    if (position >= area.lowBound && position <= area.highBound)
                    {
                        bufferArea = area;
                        break;
                    }
                }
                if (bufferArea == null)
                {
                    return true;
                }

                int bitsPosition = (int)((position - bufferArea.lowBound) * 8.0f / bitsPerSample);
                int msOffset = (int)(bitsPosition * 1000f / samplesPerSecond);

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
        /// Размер сектора буфера в байтах.
        /// </summary>
        private static int sectorSize = 0;

        /// <summary>
        /// Массив для фиксированного разбиения буфера.
        /// </summary>
        static BufferPositionNotify[] notificationPositionArray = null;

		/// <summary>
		/// Массив событий для обработки обращения к сектору буфера.
		/// </summary>
		static AutoResetEvent[] notificationEvents = null;

		/// <summary>
		/// Обработчик событий обращения к зонам буфера.
		/// </summary>
		private static Notify notifier = null;

		/// <summary>
		/// Время последней записи в соответствующие зоны буфера.
		/// </summary>
        private static LastWriteBufferAreas lastWriteBufferAreas;

        private static Thread silenceWriteThread = null;

        private static IntPtr parent = IntPtr.Zero;

		/// <summary>
		/// Инициализирует плеера.
		/// </summary>
		private static void InitPlayer()
		{
			try {
				device = new Device();
			}
			catch (Exception e) {
				throw new SoundPlayerInitException(e);
			}
			// Normal cooperative level needs the window handle stored in parent, so AddLink must
			// set parent before calling this.
			device.SetCooperativeLevel(parent, CooperativeLevel.Normal);

			WaveFormat fmt = new WaveFormat();
			fmt.FormatTag = WaveFormatTag.Pcm;
            fmt.Channels = 1;
			fmt.SamplesPerSecond = samplesPerSecond;
			fmt.BitsPerSample = 16;
			fmt.BlockAlign = (short)(fmt.Channels * (fmt.BitsPerSample / 8));
			fmt.AverageBytesPerSecond = fmt.SamplesPerSecond * fmt.BlockAlign;

            bufferLength = fmt.AverageBytesPerSecond * 2;
            // Если длина буфера меняется при создании объекта SecondaryBuffer,
            // то на это количество будет смещаться время последней записи,
            // чтобы буфер нормально утилизировался. sectorSize - Вычислить, округляя в большую сторону.
            sectorSize = (int)Math.Ceiling((double)bufferLength / numberOfSectorsInBuffer);
            if (sectorSize * numberOfSectorsInBuffer != bufferLength)
            {   // За счет округления до следующего сектора длина может изменится.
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
            buffer = new SecondaryBuffer(bufferDescription, device);

            notificationPositionArray = new BufferPositionNotify[numberOfSectorsInBuffer];
            notificationEvents = new AutoResetEvent[numberOfSectorsInBuffer];
            for (int i = 0; i < numberOfSectorsInBuffer; i++)
            {
                // Инициализация параметров для обработки событий об обращении к секторам буфера.
                // Смещение вычисляется как номер сектора, умноженный на его размер и
                // уменьшенный на 1 байт, так как в случае, когда Offset равен смещению
                // соответствующему размеру сектора, после наступления события
                // текущая позиция воспроизведения может находиться в этом секторе.
                notificationPositionArray[i].Offset = (i + 1) * sectorSize - 1;
                notificationEvents[i] = new AutoResetEvent(false);
                // Хэндлер будет ждать установки события на дескрипторе, до тех пор,
                // пока предыдущий обработчик не освободит его.
                notificationPositionArray[i].EventNotifyHandle = notificationEvents[i].SafeWaitHandle.DangerousGetHandle();
            }

            // Включение обработчика событий для обращений к буферу аудиоустройства
            // с указанными параметрами.
            notifier = new Notify(buffer);
            notifier.SetNotificationPositions(notificationPositionArray, numberOfSectorsInBuffer);

            lastWriteBufferAreas = new LastWriteBufferAreas(fmt.SamplesPerSecond, fmt.BitsPerSample);

			silenceWriteThread = new Thread(SilenceWrite);
			silenceWriteThread.Name = "запись тишины в аудиобуфер";
			silenceWriteThread.Start();
			// isInit is set only after playback starts, so PlayFrame ignores frames until the
			// device is fully built.
			buffer.Play(0, BufferPlayFlags.Looping);

			isInit = true;
		}

		/// <summary>
		/// Добавляет привязку для использования плеера от формы приложения.
		/// </summary>
		/// <param name="mainFormHandle">Хэндлер формы, на основе которой формируется окружение для получения плеера.</param>
		/// <param name="samplesPerSecond">Частота дискретизации звука.</param>
		public static void AddLink(IntPtr mainFormHandle, int samplesPerSecond)
		{
			lock (operationLockObject) {
				// Only the first link after Dispose binds a window and may rebuild the player;
				// later links just count.
				if (parent == IntPtr.Zero) {
					parent = mainFormHandle;

					Control parentControl = Control.FromHandle(mainFormHandle);
					// A different rate means the buffer format no longer matches, so the old
					// device is torn down and rebuilt.
					if (samplesPerSecond != StaticDirectSoundPlayer.samplesPerSecond) {
						if (isInit) {
							// Device creation and disposal run on the form's UI thread via Invoke.
							if (parentControl.InvokeRequired) {
								parentControl.Invoke(new SimpleExecuteHandler(Dispose));
							}
							else {
								Dispose();
							}
						}

						StaticDirectSoundPlayer.samplesPerSecond = samplesPerSecond;
						if (parentControl.InvokeRequired) {
							parentControl.Invoke(new SimpleExecuteHandler(InitPlayer));
						}
						else {
							InitPlayer();
						}
					}
					// Плеер сбрасывается при закрытии потока и инициализация окружения для этого
					// не происходит при выполнении AddLink. Поэтому выполняем инициализацию
					// при условии, что для воспроизведения нет окружения.
					else if (!isInit) {
						if (parentControl.InvokeRequired) {
							parentControl.Invoke(new SimpleExecuteHandler(InitPlayer));
						}
						else {
							InitPlayer();
						}
					}
				}
				// Every AddLink is counted, including ones that did not touch the device;
				// RemoveLink relies on this balance.
				linkCounter++;
			}
		}
        
		/// <summary>
		/// Удаляет привязку к плееру.
		/// </summary>
		public static void RemoveLink()
		{
			// Not taken under operationLockObject; the count is clamped at zero so unbalanced
			// removes do not go negative.
			linkCounter--;
			if (linkCounter <= 0) {
				linkCounter = 0;
				if (isInit) {
					Control parent = Control.FromHandle(StaticDirectSoundPlayer.parent);
					if (parent == null) {
						// Disposal needs the owner's thread; a destroyed form leaves no thread to
						// marshal to.
						throw new SoundDeviceParentMissingException();
					}
					if (parent.InvokeRequired) {
						parent.Invoke(new SimpleExecuteHandler(Dispose));
					}
					else {
						Dispose();
					}
				}
			}
		}

		internal delegate void SimpleExecuteHandler();
        
		/// <summary>
		/// Уводит звук на проигрывание.
		/// </summary>
		/// <param name="frame">Фрейм аудио.</param>
		/// <param name="frameLength">Реальная длина аудио фрейма.</param>
		public static void PlayFrame(byte[] frame, int frameLength)
		{
			if (!StaticDirectSoundPlayer.isInit)
				return;

			lock (operationLockObject) {
				try {
					if (buffer.Status.BufferLost == true)
					{	// Если буфер потерян, попробовать его восстановить.
						buffer.Restore();
					}
                    // Waits up to 500 ms for the silence thread; on timeout the frame is dropped.
                    if (bufferAccessible.WaitOne(500, false)) {
                        // Буфер восстановлен, он не заблокирован из нити заполнения нулями; поэтому можно писать.
                        lastWriteBufferAreas.Clear();
                        try {
                            // Positive offset with the frame reaching the play position means a
                            // full write would overrun audio being played; only the bytes up to
                            // the play cursor are written, the rest dropped.
                            int bufferOffset = buffer.PlayPosition - nextBufferPosition;
                            if (bufferOffset > 0 && nextBufferPosition + frameLength >= buffer.PlayPosition) {
                                byte[] audio = new byte[bufferOffset];
                                Array.Copy(frame, audio, bufferOffset);
                                buffer.Write(nextBufferPosition, audio, LockFlag.None);
                                nextBufferPosition += bufferOffset;
                                lastWriteBufferAreas.AddArea(new WriteBufferArea(nextBufferPosition - bufferOffset, nextBufferPosition, DateTime.Now));
                            } else if (nextBufferPosition + frameLength <= bufferLength) {
                                byte[] audio = new byte[frameLength];
                                Array.Copy(frame, audio, frameLength);
                                buffer.Write(nextBufferPosition, audio, LockFlag.None);
                                nextBufferPosition += frameLength;
                                lastWriteBufferAreas.AddArea(new WriteBufferArea(nextBufferPosition -frameLength, nextBufferPosition, DateTime.Now));
                            } else {
                                // Bytes past the end, e.g. next 63000, frame 2000, length 64000:
                                // 1000 bytes go at 63000, 1000 at 0.
                                int backAudioMarkerOffset = nextBufferPosition + frameLength - bufferLength;
                                // When next equals the buffer length, the tail part is empty and
                                // the whole frame goes to offset 0.
                                if (backAudioMarkerOffset < frameLength) {
                                    byte[] time = new byte[frameLength - backAudioMarkerOffset];
                                    Array.Copy(frame, time, time.Length);
                                    buffer.Write(nextBufferPosition, time, LockFlag.None);
                                    lastWriteBufferAreas.AddArea(new WriteBufferArea(nextBufferPosition, nextBufferPosition + time.Length, DateTime.Now));
                                }
                                nextBufferPosition = 0;
                                byte[] audio = new byte[backAudioMarkerOffset];
                                Array.Copy(frame, frameLength - backAudioMarkerOffset, audio, 0, audio.Length);
                                buffer.Write(nextBufferPosition, audio, LockFlag.None);
                                nextBufferPosition += backAudioMarkerOffset;
                                lastWriteBufferAreas.AddArea(new WriteBufferArea(nextBufferPosition - backAudioMarkerOffset, nextBufferPosition, DateTime.Now));
                            }
                        }
                        finally
                        {
                            bufferAccessible.Set();
                        }
                    }
				}
				catch {
				}
			}
		}

        /// <summary>
        /// Записывает нулевые значения в пройденные зоны буфера.
        /// </summary>
        private static void SilenceWrite()
        {
            byte[] sector = new byte[sectorSize];
            for (int i = 0; i < sector.Length; i++ )
            {
                sector[i] = 0;
            }
            while (true) {
                int position = WaitHandle.WaitAny(notificationEvents) * sectorSize;
                DateTime timeTag = DateTime.Now;
                // Non-blocking: if a frame is being written the sector is skipped rather than
                // delaying the notification loop.
                if (bufferAccessible.WaitOne(0, false))
                {
                    try
                    {
                        if (lastWriteBufferAreas.IsAreaDirty(position, timeTag))
                        {
                            buffer.Write(position, sector, LockFlag.None);
                        }
                    }
                    catch
                    {
                        break;
                    }
                    finally
                    {
                        bufferAccessible.Set();
                    }
                }
            }
        }
        
		/// <summary>
		/// Освобождает занятые ресурсы.
		/// </summary>
		public static void Dispose()
		{
			// Same lock as playback, so teardown never interleaves with a frame write.
			lock (StaticDirectSoundPlayer.operationLockObject) {
				if (silenceWriteThread != null)
				{
					try
					{
						silenceWriteThread.Abort();
					}
					finally
					{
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
				if (device != null) {
					try {
						try {
							// The device is released after its buffer, which was created from it.
							device.Dispose();
						}
						catch { }
					}
					finally {
						device = null;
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

				isInit = false;
				// Clearing parent lets the next AddLink rebind to a new window and reinitialise.
				parent = IntPtr.Zero;
			}
		}
	}
}
