/*
 * Reads frames from an MP4 file and builds the header bytes for writing one. Opening parses the
 * top-level atoms one after another, and the moov atom supplies the resolution, times, a key-frame
 * table and per-track frame tables. Each frame table is wrapped in a Track object that keeps its
 * own cursor. GetFirstFrame resets both cursors, and GetNextFrame advances the video or audio
 * cursor, interleaving the two by timestamp when no type is asked for. GetFrame binary-searches
 * the tracks for a byte position, seeks there and reads the frame under a lock on the stream. The
 * static CreateMetaData works the other way, turning frame statistics into ftyp, free, moov and
 * mdat header bytes.
 */
namespace Peldatro.RecordFileStream
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using VideoSource;
	using CameraStream;
	using FFmpegWrapper;

    using log4net;

    using DirectShowLib;

	#region Класс MP4 файла
	/// <summary>
	/// Класс MP4 файла.
	/// </summary>
	public class FrameStreamMP4: FrameStream
	{

		#region Статические методы

		/// <summary>
		/// Создает наборы байт (MetaData + mdat) для записи в файл mp4
		/// </summary>
		/// <param name="frameStatistic">Статистика видеопотока с покадровой информацией.</param>
		/// <param name="totalDataSize">Размер блока кадров.</param>
		/// <returns>Возвращает наборы байт (MetaData + mdat) для записи в файл mp4.</returns>
		public static byte[] CreateMetaData(AudioVideoParameters avParams, FrameStatistic frameStatistic, long totalDataSize,
			out MP4MoovAtom moovAtom)
		{
			// The out parameter must be assigned on every path; it stays null if the method stops
			// before the first moov atom is built.
			moovAtom = null;

			// Ticks per second for the moov durations. With 1000 each tick is a millisecond, so
			// lengthFactor is 1.0 and dividing or multiplying by it leaves values unchanged.
			int timeScale = 1000;
			double lengthFactor = 1000.0 / timeScale;

			// Time of the last accepted video frame. MinValue marks that none has been seen yet,
			// so the first video frame gets no gap.
			DateTime currentTime = DateTime.MinValue;
			// Stream position of the last accepted video frame, whose table row receives the gap
			// to the next video frame; -1 until the first one.
			long prevFramePosition = -1;

			// Gap in ticks between the last two video frames; it survives the loop and is reused
			// as the duration of the final frame.
			long videoTimestamp = 0;

			// Sum of audio frame sizes in samples (or in bytes when audioSamplesPerFrame is not
			// set), later divided by the sample rate.
			long audioDataSize = 0;

			long movieDuration = 0;                             // размер временного фрейма для видео в тиках (в задаваемом масштабе)
			long audioDuration = 0;

			try
			{
				// Rows are keyed and ordered by stream position, so frameTable ends up sorted by
				// position whatever order the statistic has, and duplicate positions can be found.
				SortedList<long, FrameTableRow> elst = new SortedList<long, FrameTableRow>();

				long frameSize;

				foreach (FrameStatisticItem item in frameStatistic)
				{
					// Nothing is recorded until the first key frame, so the table always starts
					// with a key frame; earlier video and audio items are dropped.
					if (elst.Count == 0 && item.type != FrameType.Key)
						continue;

					// Keys.First() is the lowest position recorded so far; the list is never empty
					// here because the check above admits a key frame first.
					if (item.type == FrameType.Audio && item.streamPosition < elst.Keys.First())
						// при ступенчатом увеличении битрейта здесь записываются остатки аудио от раннего временого интервала с низким битрейтом
						continue;

					// A second item at a position already used is logged and ignored; the first
					// item seen keeps the row.
					if (elst.ContainsKey(item.streamPosition))
					{
						log.Warn(String.Format(Messages.Log_FramePositionDuplicate, item.streamPosition, elst[item.streamPosition].type,
							item.type, item.frameTime.ToString("HH:mm:ss.fff")));
						continue;
					}

					frameSize = 0;

					if (item.type != FrameType.Audio)
					{
						if (currentTime != DateTime.MinValue)
						{
							// Example: video frames at 0, 40 and 80 ms give gaps of 40 and 40, and
							// movieDuration reaches 80 in the loop. A gap that rounds below 1, as
							// for two frames with the same time, is raised to 1 so every frame
							// keeps a positive duration.
							videoTimestamp = (long)Math.Round((item.frameTime - currentTime).TotalMilliseconds / lengthFactor);
							if (videoTimestamp < 1)
								videoTimestamp = 1;
							movieDuration += videoTimestamp;
						}
						currentTime = item.frameTime;

						// The gap is stored on the previous video row, so each row holds the time
						// until the next video frame. The new row is created with the same gap (0
						// for the first frame) and keeps it if no later video frame follows.
						if (prevFramePosition != -1)
							elst[prevFramePosition].timestamp = frameSize = videoTimestamp;
					}
					else
					{
						// Audio rows carry the fixed samples per frame when that is known,
						// otherwise the item's byte size.
						frameSize = avParams.audioSamplesPerFrame > 0 ? avParams.audioSamplesPerFrame : item.size;
						audioDataSize += frameSize;
					}
					elst.Add(item.streamPosition, new FrameTableRow(item.type, frameSize,
						item.size, item.streamPosition));

					// Only video items move prevFramePosition, so audio rows between two video
					// frames never receive a gap.
					if (item.type != FrameType.Audio)
						prevFramePosition = item.streamPosition;
				}

				// The final video frame is counted once more with the last gap. Continuing the
				// example: (80 + 40) × 1.0 = 120 ticks for three frames.
				movieDuration = (long)((movieDuration + videoTimestamp) * lengthFactor);                    // продолжительность видеофайла в тиках (с заданным масштабом)
				// Audio duration in milliseconds is total samples over the sample rate. For
				// example, 43 frames of 1024 samples at 44100 Hz give 44032 / 44100 × 1000 ≈ 998
				// after truncation. It is 0 when the rate is unknown.
				audioDuration = avParams.audioSamplesPerSec > 0 ? (int)((double)audioDataSize / avParams.audioSamplesPerSec * 1000) : 0;

				List<FrameTableRow> frameTable = new List<FrameTableRow>();
				frameTable.AddRange(elst.Values);

				// Each atom is built in its own try, so a failure is reported with the atom's
				// name, while a thread abort ends the method with null.
				MP4FtypAtom ftyp = null;
				try
				{
					ftyp = new MP4FtypAtom();
				}
				catch (ThreadAbortException)
				{
					return null;
				}
				catch (Exception ex)
				{
					throw new MP4AtomCreateException("FtypAtom", ex);
				}

				MP4MdatAtom mdat = null;
				try
				{
					// totalDataSize is the size of the frame data that follows the header. The
					// atom's Size counts it, but ToByteArray writes only the 8-byte header.
					mdat = new MP4MdatAtom(totalDataSize);
				}
				catch (ThreadAbortException)
				{
					return null;
				}
				catch (Exception ex)
				{
					throw new MP4AtomCreateException("MdatAtom", ex);
				}

				MP4Atom free = null;
				try
				{
					free = new MP4Atom("free");
				}
				catch (ThreadAbortException)
				{
					return null;
				}
				catch (Exception ex)
				{
					throw new MP4AtomCreateException("FreeAtom", ex);
				}

				// поскольку продолжительность видеофрагмента фиксирован, не зависимо от количества аудио фреймов,
				// сначала формируем moov фрагмент с предположением, что чанков аудио нет
				try
				{
					// The final argument 0 is a placeholder; only the Size of this first moov is
					// used, below.
					moovAtom = new MP4MoovAtom(avParams, frameTable, (int)movieDuration, timeScale, (int)audioDuration, 0);
				}
				catch (ThreadAbortException)
				{
					return null;
				}
				catch (Exception ex)
				{
					throw new MP4AtomCreateException("MoovAtom (1)", ex);
				}

				// потом добавляем размер ftyp, free и moov к совместному с mdat размеру, вычитаем размер conten'а mdat,
				// и получаем смещение от начала файла до первого аудио чанка,
				// т.к. в этом случае размер аудио чанков фиксирован и значит не будет влиять на размер moov
				try
				{
					// Offset of the first mdat payload byte: ftyp (32 bytes) + free (8) + moov +
					// mdat header (8). With a 1200-byte moov this gives 1248. The moov size has to
					// stay the same between the two passes for this offset to hold.
					moovAtom = new MP4MoovAtom(avParams, frameTable, (int)movieDuration, timeScale, (int)audioDuration,
						(int)(ftyp.Size + free.Size + moovAtom.Size + mdat.Size - mdat.ContentSize));
				}
				catch (ThreadAbortException)
				{
					return null;
				}
				catch (Exception ex)
				{
					throw new MP4AtomCreateException("MoovAtom (2)", ex);
				}

				// Atoms are written in the same order whose sizes were summed for the offset
				// above. The array ends with the mdat header; the frame data itself is not part of
				// it.
				using (MemoryStream ms = new MemoryStream())
				{
					byte[] buffer = ftyp.ToByteArray();
					ms.Write(buffer, 0, buffer.Length);

					buffer = free.ToByteArray();
					ms.Write(buffer, 0, buffer.Length);

					buffer = moovAtom.ToByteArray();
					ms.Write(buffer, 0, buffer.Length);

					buffer = mdat.ToByteArray();
					ms.Write(buffer, 0, buffer.Length);

					return ms.ToArray();
				}
			}
			catch (ThreadAbortException)
			{
				return null;
			}
			catch (Exception ex)
			{
				throw new FrameStreamMetadataCreateException(".mp4", ex);
			}
		}

		/// <summary>
		/// GetFrame only accepts MP4Frame instances, and this supplies a blank one.
		/// </summary>
		public static RawFrame GetEmptyFrame()
		{
			return new MP4Frame();
		}

		#endregion


		#region Вложенный класс дорожки

		/// <summary>
		/// Класс дорожки "Track".
		/// </summary>
		private class Track
		{
			#region Внутренние переменные


			/// <summary>
			/// Таблица фреймов.
			/// </summary>
			private FrameTableRow[] frameTable;

			/// <summary>
			/// Конфигурация битового потока.
			/// </summary>
			private byte[] decoderConfiguration;

			/// <summary>
			/// Конфигурация битового потока.
			/// </summary>
			public byte[] DecoderConfiguration { get { return decoderConfiguration; } }

			/// <summary>
			/// Номер текущей видеоточки.
			/// </summary>
			private long currentFrameNumber = -1;

			/// <summary>
			/// Timestamp of the frame under the cursor, or 0 before the first GetNextFramePosition
			/// and after Reset.
			/// </summary>
			public long CurrentFrameTimestamp { get { return currentFrameNumber == -1 ? 0 : frameTable[currentFrameNumber].timestamp; } }

			/// <summary>
			/// Timestamp of the frame the next GetNextFramePosition would return, or -1 when the
			/// cursor is on the last row or the table is empty. GetNextFrame compares these values
			/// to interleave the tracks.
			/// </summary>
			public long NextFrameTimestamp
			{
				get
				{
					return frameTable.Length > 0 && currentFrameNumber < frameTable.Length - 1 ?
						frameTable[currentFrameNumber + 1].timestamp : -1;
				}
			}

			public int CurrentFrameSize { get { return currentFrameNumber == -1 ? 0 : frameTable[currentFrameNumber].size; } }

			public FrameType CurrentFrameType { get { return currentFrameNumber == -1 ? FrameType.Undefined : frameTable[currentFrameNumber].type; } }

			#endregion


			#region Конструкторы

			/// <summary>
			/// Конструктор.
			/// </summary>
			/// <param name="frameTable">Список значений таблицы фреймов.</param>
			/// <param name="decoderConfiguration">Конфигурация битового потока.</param>
			public Track(List<FrameTableRow> frameTable, byte[] decoderConfiguration)
			{
				// Copied to an array for indexed binary search; the searches below assume it is
				// ordered by ascending position.
				this.frameTable = frameTable.ToArray();
				this.decoderConfiguration = decoderConfiguration;
			}

			#endregion


			#region Методы

			/// <summary>
			/// Appends one item per row, with time initTime plus the row's timestamp in
			/// milliseconds; the position is narrowed to int.
			/// </summary>
			public void GetFrameStatistic(List<FrameStatisticItem> frameStatistic, DateTime initTime)
			{
				foreach (FrameTableRow frame in frameTable)
					frameStatistic.Add(new FrameStatisticItem(frame.type, initTime.AddMilliseconds(frame.timestamp),
						(int)frame.position, frame.size, 0, ""));
			}

			/// <summary>
			/// Возвращает позицию следующего фрейма.
			/// </summary>
			/// <returns>Возвращает позицию следующего фрейма.</returns>
			public long GetNextFramePosition()
			{
				// Advances the cursor and returns the new row's position, or -1 once every row has
				// been returned; the cursor then stays on the last row.
				if (currentFrameNumber < frameTable.Length - 1)
				{
					++currentFrameNumber;
					return frameTable[currentFrameNumber].position;
				}
				return -1;
			}

			/// <summary>
			/// Сбрасывает установку позиции.
			/// </summary>
			public void Reset()
			{
				// After this, the next GetNextFramePosition returns the first row.
				currentFrameNumber = -1;
			}

			/// <summary>
			/// Определяет, содержит ли данный поток заданную позицию.
			/// </summary>
			/// <param name="position">Позиция.</param>
			/// <returns>Возвращает true, если данный поток содержит заданную позицию, иначе false.</returns>
			public bool ContainsPosition(long position)
			{
				// Binary search with exclusive bounds lim and fin. It breaks on a match while fin
				// - lim is still above 1, and otherwise ends with fin - lim == 1, so the final
				// comparison tells found from missing. Example with positions 100, 250 and 400:
				// searching 250 hits mid 1 at once, while searching 300 narrows to lim 1, fin 2
				// and returns false.
				int lim = -1;
				int fin = frameTable.Length;

				int mid = 0;
				while (fin - lim > 1)
				{
					mid = lim + fin >> 1;

					if (frameTable[mid].position == position)
						break;
					else
					{
						if (frameTable[mid].position > position)
							fin = mid;
						if (frameTable[mid].position < position)
							lim = mid;
					}
				}

				return fin - lim > 1;
			}

			/// <summary>
			/// Устанавливает текущей видеоточкой трека ту, что содержит указанную позицию.
			/// </summary>
			/// <param name="position">Позиция.</param>
			/// <returns>При успешном выполнении возвращает true, -иначе false.</returns>
			public bool GoToPosition(long position)
			{
				// Fast path when the cursor already stands on the position, as after
				// GetNextFramePosition followed by GetFrame.
				if (currentFrameNumber > -1 && currentFrameNumber < frameTable.Length
						&& frameTable[currentFrameNumber].position == position)
					return true;

				int lim = -1;
				int fin = frameTable.Length;

				while (fin - lim > 1)
				{
					// The search writes the cursor itself, so on a miss the cursor stays at the
					// last row probed and the method returns false.
					currentFrameNumber = lim + fin >> 1;

					if (frameTable[currentFrameNumber].position == position)
						break;
					else
					{
						if (frameTable[currentFrameNumber].position > position)
							fin = (int)currentFrameNumber;
						if (frameTable[currentFrameNumber].position < position)
							lim = (int)currentFrameNumber;
					}
				}

				return frameTable[currentFrameNumber].position == position;
			}

			#endregion
		}

		#endregion


		#region Внутренние переменные
		
		/// <summary>
		/// Предопределённые аттомы MP4 файла.
		/// </summary>
		private List<MP4Atom> headAtoms = new List<MP4Atom>();

		/// <summary>
		/// Метаданные файла.
		/// </summary>
		private MP4MoovAtom streamMetaData;

		/// <summary>
		/// Таблица строк ключевых фреймов.
		/// </summary>
		private KeyFrameTableRow[] keyFrameTable;

		/// <summary>
		/// Дорожка видео.
		/// </summary>
		private Track videoTrack;

		/// <summary>
		/// Дорожка аудио.
		/// </summary>
		private Track audioTrack;

		/// <summary>
		/// Логгер log4net.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamMP4));

		#endregion


		#region Публичные свойства

		/// <summary>
		/// Метаданные файла.
		/// </summary>
		public MP4MoovAtom StreamMetaData { get { return streamMetaData; } }

		/// <summary>
		/// Формат видео потока.
		/// </summary>
		public override StreamFormat VideoFormat { get { return streamMetaData == null ? StreamFormat.unknown : streamMetaData.VideoFormat; } }

		/// <summary>
		/// Формат аудио потока.
		/// </summary>
		public override StreamFormat AudioFormat { get { return streamMetaData == null ? StreamFormat.unknown : streamMetaData.AudioFormat; } }

		public override WaveFormatEx WaveFormat { get { return streamMetaData == null ? null : streamMetaData.WaveFormat; } }

		/// <summary>
		/// Позиция в потоке байт с учётом смещения, или -1, если пара "смещение-продолжительность" валидна.
		/// </summary>
		public override long StreamPosition
		{
			get { return base.StreamPosition; }
			set
			{
				// Besides setting the base position, this moves the cursor of the track that owns
				// the position. Video is checked first, and a position in neither track leaves
				// both cursors unchanged.
				base.StreamPosition = value;

				if (videoTrack != null && videoTrack.ContainsPosition(value))
					videoTrack.GoToPosition(value);
				else if (audioTrack != null && audioTrack.ContainsPosition(value))
					audioTrack.GoToPosition(value);
			}
		}

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор для целей чтения с диска.
		/// </summary>
		/// <param name="fileName">Имя mp4 файла.</param>
		public FrameStreamMP4(string fileName): this(fileName, DateTime.MinValue) { }

		/// <summary>
		/// Конструктор для целей чтения с диска.
		/// </summary>
		/// <param name="fileName">Имя mp4 файла.</param>
		/// <param name="fileRegistrationTime">Время регистрации файла.</param>
		public FrameStreamMP4(string fileName, DateTime fileRegistrationTime): base(fileName, fileRegistrationTime)
		{
			// Parses the file at once; OpenFile does the work.
			OpenFile();
		}


		#region 14448

		/// <summary>
		/// Конструктор для целей чтения с диска.
		/// </summary>
		/// <param name="fileInfo">Полное имя mp4 файла.</param>
		public FrameStreamMP4(FileInfo fileInfo): this(fileInfo, DateTime.MinValue) { }

		/// <summary>
		/// Конструктор для целей чтения с диска.
		/// </summary>
		/// <param name="fileInfo">Полное имя mp4 файла.</param>
		/// <param name="fileRegistrationTime">Время регистрации файла.</param>
		public FrameStreamMP4(FileInfo fileInfo, DateTime fileRegistrationTime): base(fileInfo, fileRegistrationTime)
		{
			OpenFile();
		}

		#endregion

		#endregion

		#region Публичные методы

		/// <summary>
		/// Обработка файла.
		/// </summary>
		public override void Open()
		{
			// OpenFile sets isOpen only after a full parse, so a failed or aborted open can be
			// retried here.
			if (!isOpen)
			{
				OpenFile();
			}
		}

		/// <summary>
		/// Обработка файла.
		/// </summary>
		private void OpenFile()
		{
			try
			{
				// Without a stream there is nothing to parse. A known file that no longer exists
				// is an error; otherwise the method returns with isOpen still false.
				if (stream == null)
				{
					if (fileInfo != null && !fileInfo.Exists)
						throw new FileMissingException(fileInfo.FullName);

					return;
				}

				MP4Atom atom = null;
				// Top-level atoms are read one after another until Parse returns null at the end
				// of the stream. Parse seeks past mdat content, so only metadata is loaded.
				while ((atom = MP4Atom.Parse(stream)) != null)
				{
					if (atom is MP4MoovAtom)
					{
						streamMetaData = (MP4MoovAtom)atom;

						videoResolution = streamMetaData.Resolution;
						videoFramerate = (int)Math.Round((double)streamMetaData.VideoFrameRate, 0);

						// A first-frame time that is already set is kept; the moov creation time
						// is used only when none was given.
						if (firstFrameTime == DateTime.MinValue)
							firstFrameTime = streamMetaData.CreationTime;
						duration = streamMetaData.Duration;
						// lastFrameTime is derived from firstFrameTime, so it follows whichever
						// source set that time.
						lastFrameTime = firstFrameTime.AddMilliseconds(streamMetaData.LastVideoFrameTimeOffset);

						List<KeyFrameTableRow> kftl = streamMetaData.KeyFrameTableLoad();
						if (kftl != null)
							keyFrameTable = kftl.ToArray();

						List<FrameTableRow> ftl = streamMetaData.VideoFrameTableLoad();
						// An empty video table leaves videoTrack null and firstFramePosition
						// unchanged; otherwise firstFramePosition comes from the first video row.
						if (ftl != null && ftl.Count > 0)
						{
							videoTrack = new Track(ftl, streamMetaData.VideoDecoderSpecificInfo);
							firstFramePosition = ftl.First().position;
						}

						ftl = streamMetaData.AudioFrameTableLoad();
						// Unlike video, the audio track is created even when its table is empty.
						if (ftl != null)
							audioTrack = new Track(ftl, streamMetaData.AudioDecoderSpecificInfo);

						videoCodecExtraData = streamMetaData.VideoDecoderSpecificInfo;
						audioCodecExtraData = streamMetaData.AudioDecoderSpecificInfo;
					}
					// Every top-level atom, moov included, is kept in headAtoms.
					headAtoms.Add(atom);
				}

				isOpen = true;
			}
			catch (ThreadAbortException) { }
			catch (Exception ex)
			{
				throw new FileOpeningException(FileFullName, ex);
			}
		}


		/// <summary>
		/// Получает первый фрейм
		/// </summary>
		/// <param name="frame">Пустой фрейм.</param>
		/// <returns></returns>
		public override bool GetFirstFrame(RawFrame frame, FrameType type)
		{
			// isDisposed is a boxed object that serves both as the lock and as the flag.
			lock (isDisposed)
			{
				if ((bool)isDisposed)
					return false;
			}

			// Both cursors go back before their first row, so GetNextFrame starts each track from
			// its beginning.
			if (audioTrack != null)
				audioTrack.Reset();
			if (videoTrack != null)
				videoTrack.Reset();

			return GetNextFrame(frame, type);
		}

		/// <summary>
		/// Получает следующий фрейм.
		/// </summary>
		/// <param name="frame">Пустой фрейм.</param>
		/// <returns></returns>
		public override bool GetNextFrame(RawFrame frame, FrameType type)
		{
			try
			{
				long position;
				FrameType chosenType;
				// Loops until a frame is read. When GetFrame rejects a position, that frame is
				// skipped and the cursor moves on.
				do
				{
					// Chooses which track to advance. Undefined interleaves by next timestamp and
					// Audio reads audio. Key, Group and Delta all read the next video frame
					// whatever its own type, and any type other than Video ends up on the audio
					// track.
					chosenType = type;
					switch (type)
					{
						case FrameType.Undefined:

							if (audioTrack == null)
								chosenType = FrameType.Video;
							else
							{
								// Ties go to video, and once audio has no next row video is read.
								DateTime videoTime = firstFrameTime.AddMilliseconds(videoTrack.NextFrameTimestamp);

								if (audioTrack.NextFrameTimestamp != -1)
								{
									DateTime audioTime = firstFrameTime.AddMilliseconds(audioTrack.NextFrameTimestamp);
									chosenType = videoTime <= audioTime ? FrameType.Video : FrameType.Audio;
								}
								else
									chosenType = FrameType.Video;
							}
							break;

						case FrameType.Audio:
							break;

						case FrameType.Key:
						case FrameType.Group: 
						case FrameType.Delta:
							chosenType = FrameType.Video;
							break;
					}

					// -1 means the chosen track is exhausted, which ends reading even if the other
					// track still has rows.
					position = chosenType == FrameType.Video ? videoTrack.GetNextFramePosition() : audioTrack.GetNextFramePosition();

					if (position == -1)
						return false;
				}
				while (!GetFrame(position, frame));

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}


		/// <summary>
		/// Получает фрейм, расположенный в файле по указанной позиции.
		/// </summary>
		/// <param name="position">Позиция.</param>
		/// <param name="frame">Пустой фрейм</param>
		/// <returns></returns>
		public override bool GetFrame(long position, RawFrame frame)
		{
			lock (isDisposed)
			{
				if ((bool)isDisposed)
					return false;
			}

			MP4Frame mp4Frame = frame as MP4Frame;
			if (mp4Frame == null)
				return false;

			if (stream != null)
			{
				int size = 0;
				// A position that is not found in the video track is taken to be audio.
				FrameType frameType = videoTrack != null && videoTrack.ContainsPosition(position) ? FrameType.Video : FrameType.Audio;

				if (frameType == FrameType.Video)
				{
					videoTrack.GoToPosition(position);
					size = videoTrack.CurrentFrameSize;
					frameType = videoTrack.CurrentFrameType;
					// For video the frame type is taken from the table row; for audio it stays
					// Audio.
					streamTime = firstFrameTime.AddMilliseconds(videoTrack.CurrentFrameTimestamp);
				}
				else
				{
					audioTrack.GoToPosition(position);
					size = audioTrack.CurrentFrameSize;
					streamTime = firstFrameTime.AddMilliseconds(audioTrack.CurrentFrameTimestamp);
				}

				// Rejects sizes and positions that do not fit in the file before the buffer is
				// allocated; for example, a 5000-byte frame at position 1000 in a 5500-byte file
				// is refused.
				if (size < 0 || position < 0 || size > stream.Length - position)
					return false;

				frame_content = new byte[size];
				// Seek and Read must not be interleaved with another reader of the same stream, so
				// both happen under the stream lock.
				lock (stream)
				{
					stream.Seek(position, SeekOrigin.Begin);
					if (stream.Read(frame_content, 0, size) != size)
						return false;

					mp4Frame.ConvertToAnnexB(frame_content, this, position, frameType, streamTime);
					return true;
				}
			}

			return false;
		}


		public override List<FrameStatisticItem> GetFrameStatistic()
		{
			// Built once and cached. Video items come first, then audio, so the list is grouped by
			// track rather than ordered by time.
			if (frameStatistic == null)
			{
				frameStatistic = new List<FrameStatisticItem>();
				if (videoTrack != null)
					videoTrack.GetFrameStatistic(frameStatistic, firstFrameTime);
				if (audioTrack != null)
					audioTrack.GetFrameStatistic(frameStatistic, firstFrameTime);
			}

			return frameStatistic;
		}


		public override RawFrame GetFrameBlank() { return GetEmptyFrame(); }


		/// <summary>
		/// Binary search over key-frame timestamps in milliseconds from firstFrameTime. An exact
		/// hit returns that key frame; otherwise lim ends as the last key frame before the wanted
		/// time and fin as the first after it. Example with timestamps 0, 2000 and 4000 and a
		/// wanted offset of 3000: the search ends with lim 1 and fin 2, so Previous returns the
		/// frame at 2000 and any other seek type the one at 4000.
		/// </summary>
		public override long GetNearIntraPosition(DateTime wantedDateTime, PositionSeekType seekType)
		{
			if (keyFrameTable != null)
			{
				double sec = (wantedDateTime - firstFrameTime).TotalMilliseconds;

				double nsec = double.MinValue;

				int lim = -1;
				int fin = keyFrameTable.Length;

				int mid = 0;
				while (fin - lim > 1)
				{
					mid = lim + fin >> 1;
					nsec = keyFrameTable[mid].timestamp;
					if (nsec == sec)
						break;

					if (nsec > sec)
						fin = mid;
					if (nsec < sec)
						lim = mid;
				}

				if (nsec == sec)
					return keyFrameTable[mid].position;

				// Previous with no earlier key frame falls back to the first later one. A wanted
				// time beyond the last key frame makes fin equal the length and gives -1, as does
				// an empty table.
				int index = seekType == PositionSeekType.Previous && lim != -1 ? lim : fin;
				return index < keyFrameTable.Length ? keyFrameTable[index].position : -1;
			}

			return -1;
		}


		/// <summary>
		/// Освобождает занятые ресурсы.
		/// </summary>
		public override void Dispose()
		{
			// Base disposal runs first; then the references to the parsed atoms, metadata and
			// tracks are released.
			base.Dispose();

			headAtoms.Clear();

			streamMetaData = null;
			keyFrameTable = null;
			videoTrack = null;
			audioTrack = null;
		}

		#endregion
	}
	#endregion
}
