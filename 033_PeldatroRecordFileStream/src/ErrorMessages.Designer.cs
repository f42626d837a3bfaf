namespace Peldatro.RecordFileStream {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически с помощью класса StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурсов .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.RecordFileStream.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя выделить память для кадра {0} в размере {1}..
        /// </summary>
        internal static string AllocFrameMemoryException {
            get {
                return ResourceManager.GetString("AllocFrameMemoryException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при разборе индекса сдвигов внутри видеофайла.
        /// </summary>
        internal static string DraviniaFrameIndexParseException {
            get {
                return ResourceManager.GetString("DraviniaFrameIndexParseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно конвертировать индекс сдвигов внутри видеофайла в поток байтов..
        /// </summary>
        internal static string DraviniaFrameIndexToByteArrayException {
            get {
                return ResourceManager.GetString("DraviniaFrameIndexToByteArrayException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удается задать формат потока данных для файла {0}.
        /// </summary>
        internal static string CheckStreamParametersException {
            get {
                return ResourceManager.GetString("CheckStreamParametersException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество миллисекунд в дате-времени выходит за пределы интервала значений
        ///0 .. 999; с полученным значением: {0}.
        /// </summary>
        internal static string DateTimeMillisecondsIsOutOfRange {
            get {
                return ResourceManager.GetString("DateTimeMillisecondsIsOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не могу обработать файл видео-данных {0}, для него уже выполнен обработчик удаления файла..
        /// </summary>
        internal static string FileDeleteSubscribersProcessingException {
            get {
                return ResourceManager.GetString("FileDeleteSubscribersProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невоможно построить имя файла для камеры {0} в канале {1} на {2}.
        /// </summary>
        internal static string FileNameByTimeException {
            get {
                return ResourceManager.GetString("FileNameByTimeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно обработать имя файла {0}.
        /// </summary>
        internal static string FileNameParsingException {
            get {
                return ResourceManager.GetString("FileNameParsingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно загрузить файлы по списку плейлиста {0}.
        /// </summary>
        internal static string FilesByPlaylistLoadingException {
            get {
                return ResourceManager.GetString("FilesByPlaylistLoadingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не могу обработать файл видео-данных {0}, для него уже выполнен обработчик начала проигрывания..
        /// </summary>
        internal static string FileStartPlaySubscribersProcessingException {
            get {
                return ResourceManager.GetString("FileStartPlaySubscribersProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить фреймрейт..
        /// </summary>
        internal static string FramerateDeterminationException {
            get {
                return ResourceManager.GetString("FramerateDeterminationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно получить статистику о кадрах.
        /// </summary>
        internal static string FrameStatisticObtainingException {
            get {
                return ResourceManager.GetString("FrameStatisticObtainingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно обновить статистику о кадрах.
        /// </summary>
        internal static string FrameStatisticUpdateException {
            get {
                return ResourceManager.GetString("FrameStatisticUpdateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно закрыть файл с видеоданными.
        /// </summary>
        internal static string FrameStreamDisposeException {
            get {
                return ResourceManager.GetString("FrameStreamDisposeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно обработать файл с видеоданными с именем {0}.
        /// </summary>
        internal static string FrameStreamException {
            get {
                return ResourceManager.GetString("FrameStreamException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не могу создать метаданные потока с видеоданными.
        /// </summary>
        internal static string FrameStreamMetadataCreateException {
            get {
                return ResourceManager.GetString("FrameStreamMetadataCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно разобрать метаданные потока данных, полученных для {0}.
        /// </summary>
        internal static string FrameStreamMetadataParsingException {
            get {
                return ResourceManager.GetString("FrameStreamMetadataParsingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при вычислении размера группы кадров от ключевого кадра.
        /// </summary>
        internal static string GopGroupCalculationException {
            get {
                return ResourceManager.GetString("GopGroupCalculationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить размер группы кадров от ключевого кадра..
        /// </summary>
        internal static string GopGroupDeterminationException {
            get {
                return ResourceManager.GetString("GopGroupDeterminationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер кадра равен 0 или меньше 0..
        /// </summary>
        internal static string InvalidFrameSizeException {
            get {
                return ResourceManager.GetString("InvalidFrameSizeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно скопировать файл в локальную рабочую директорию.
        /// </summary>
        internal static string LocalCopyFileException {
            get {
                return ResourceManager.GetString("LocalCopyFileException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно создать атом в структуре MP4 по данным из потока байтов..
        /// </summary>
        internal static string MP4AtomCreateException {
            get {
                return ResourceManager.GetString("MP4AtomCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при чтении заголовка атома структуры MP4..
        /// </summary>
        internal static string MP4AtomHeadReadException {
            get {
                return ResourceManager.GetString("MP4AtomHeadReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не могу обработать податом дочернего атома.
        /// </summary>
        internal static string MP4SubatomParsingException {
            get {
                return ResourceManager.GetString("MP4SubatomParsingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно найти ключевой кадр достаточно близкий к запрошенному для файла {0} с временем {1}.
        /// </summary>
        internal static string NearIntraFrameFindException {
            get {
                return ResourceManager.GetString("NearIntraFrameFindException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При восстановлении файла для кадра {0} возникла ошибка в подписчике.
        /// </summary>
        internal static string OnFrameRepairSubscriberException {
            get {
                return ResourceManager.GetString("OnFrameRepairSubscriberException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При выполнении метода подписчика OnLoadComplete, он выдал ошибку. 
        ///Для файла {0}.
        /// </summary>
        internal static string OnLoadCompleteSubscriberException {
            get {
                return ResourceManager.GetString("OnLoadCompleteSubscriberException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истёк таймаут на открытие файла.
        /// </summary>
        internal static string OpenFileTimeoutException {
            get {
                return ResourceManager.GetString("OpenFileTimeoutException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно обновить плейлист {0}.
        /// </summary>
        internal static string PlaylistAutoRefreshException {
            get {
                return ResourceManager.GetString("PlaylistAutoRefreshException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно загрузить плейлист {0}.
        /// </summary>
        internal static string PlaylistLoadException {
            get {
                return ResourceManager.GetString("PlaylistLoadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при чтении следующего кадра потока из файла {0} в позиции {1} с типом запроса {2}.
        /// </summary>
        internal static string ReadingNextFrameException {
            get {
                return ResourceManager.GetString("ReadingNextFrameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно прочитать мета-данные из видеофайла.
        /// </summary>
        internal static string ReadMetaDataException {
            get {
                return ResourceManager.GetString("ReadMetaDataException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно восстановить видеофайл {0}.
        /// </summary>
        internal static string RepairFileException {
            get {
                return ResourceManager.GetString("RepairFileException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно сместить на заданное время {0} по файловому видеопотоку {1}.
        /// </summary>
        internal static string SeekTimeInFrameStreamException {
            get {
                return ResourceManager.GetString("SeekTimeInFrameStreamException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно установить текущую позицию файлового потока {0} равной {1}.
        /// </summary>
        internal static string SetCurrentPositionException {
            get {
                return ResourceManager.GetString("SetCurrentPositionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно загрузить снимок для файла {0} в момент времени {1}.
        /// </summary>
        internal static string SnapshotLoadException {
            get {
                return ResourceManager.GetString("SnapshotLoadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не могу открыть видеофайл.
        /// </summary>
        internal static string StreamForwardOpenException {
            get {
                return ResourceManager.GetString("StreamForwardOpenException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно загрузить данные для заголовка видеофайла.
        /// </summary>
        internal static string TitleDataReadException {
            get {
                return ResourceManager.GetString("TitleDataReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно скопировать и удалить локальную временную копию файла {0}.
        /// </summary>
        internal static string TmpFileCopyDeleteException {
            get {
                return ResourceManager.GetString("TmpFileCopyDeleteException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось скопировать и удалить временную копию файла {0} за отведенный таймаут {1} секунд..
        /// </summary>
        internal static string TmpFileCopyDeleteTimeoutException {
            get {
                return ResourceManager.GetString("TmpFileCopyDeleteTimeoutException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно открыть поток видеофайла {0}.
        /// </summary>
        internal static string TmpFileStreamOpenException {
            get {
                return ResourceManager.GetString("TmpFileStreamOpenException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно прочитать буфер указанного размера {0} байт из файлового потока {1}.
        /// </summary>
        internal static string TmpFileStreamReadException {
            get {
                return ResourceManager.GetString("TmpFileStreamReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По отведенному таймауту, одна из операций не была выполнена.
        /// </summary>
        internal static string TryAgainLaterException {
            get {
                return ResourceManager.GetString("TryAgainLaterException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неожиданный размер считанного чанка атома структуры MP4..
        /// </summary>
        internal static string UnexpectedChunkSizeException {
            get {
                return ResourceManager.GetString("UnexpectedChunkSizeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует дескриптор (ES_DescrTag) код потока звуковых данных.
        /// </summary>
        internal static string UnexpectedESDescriptorException {
            get {
                return ResourceManager.GetString("UnexpectedESDescriptorException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный тип контейнера {0} для класса {1}.
        /// </summary>
        internal static string UnknownContainerTypeException {
            get {
                return ResourceManager.GetString("UnknownContainerTypeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестное имя плейлиста {0}.
        /// </summary>
        internal static string UnknownPlaylistNameException {
            get {
                return ResourceManager.GetString("UnknownPlaylistNameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный тип запроса данных: {0}.
        /// </summary>
        internal static string UnknownRequestTypeException {
            get {
                return ResourceManager.GetString("UnknownRequestTypeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неподдерживаемый формат данных на входе {0}..
        /// </summary>
        internal static string UnsupportedStreamFormatException {
            get {
                return ResourceManager.GetString("UnsupportedStreamFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внутренняя ошибка библиотеки AVI ({0}): {1}.
        /// </summary>
        internal static string Avifil32InternalException {
            get {
                return ResourceManager.GetString("Avifil32InternalException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно закрыть файл {0}.
        /// </summary>
        internal static string FileCloseException {
            get {
                return ResourceManager.GetString("FileCloseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно прочитать заголовок файла {0}.
        /// </summary>
        internal static string FileHeadReadException {
            get {
                return ResourceManager.GetString("FileHeadReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл {0} не найден.
        /// </summary>
        internal static string FileMissingException {
            get {
                return ResourceManager.GetString("FileMissingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно открыть файл {0}.
        /// </summary>
        internal static string FileOpeningException {
            get {
                return ResourceManager.GetString("FileOpeningException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить свободное место в папке {0}.
        /// </summary>
        internal static string GetFreeFolderSpaceException {
            get {
                return ResourceManager.GetString("GetFreeFolderSpaceException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить длительность видеопотока файла {0}.
        /// </summary>
        internal static string GetVideoStreamDurationException {
            get {
                return ResourceManager.GetString("GetVideoStreamDurationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недостаточная длина буфера {0} байт, требуется {1} байт.
        /// </summary>
        internal static string NotEnoughBufferLengthException {
            get {
                return ResourceManager.GetString("NotEnoughBufferLengthException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недостаточно свободного места в папке {0}: свободно {1} байт, требуется {2} байт.
        /// </summary>
        internal static string NotEnoughFreeFolderSpaceException {
            get {
                return ResourceManager.GetString("NotEnoughFreeFolderSpaceException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно разобрать имя источника {0}.
        /// </summary>
        internal static string SourceNameParseException {
            get {
                return ResourceManager.GetString("SourceNameParseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найдена информация о потоках файла {0}.
        /// </summary>
        internal static string StreamInfoNotFoundException {
            get {
                return ResourceManager.GetString("StreamInfoNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неподдерживаемый формат записи видео {0} для контейнера {1}.
        /// </summary>
        internal static string UnsuppotedWrittingVideoFormatException {
            get {
                return ResourceManager.GetString("UnsuppotedWrittingVideoFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось закрыть видеофайл {0}.
        /// </summary>
        internal static string VideoFileCloseException {
            get {
                return ResourceManager.GetString("VideoFileCloseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В файле {0} не найден видеопоток.
        /// </summary>
        internal static string VideoStreamNotFoundException {
            get {
                return ResourceManager.GetString("VideoStreamNotFoundException", resourceCulture);
            }
        }
    }
}
