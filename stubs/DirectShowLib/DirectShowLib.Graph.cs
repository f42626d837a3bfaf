// Stand-in for DirectShow's filter graph manager and sample grabber (the FilterGraph and SampleGrabber coclasses of
// DirectShow.NET), Windows' media host and renderer, which are not rebuilt: plain managed objects with the interfaces
// the file player (027 VideoGraph, FileVideoGraph, PictureGrabber) casts them to. The graph's source reads an AVI
// file's headers (video size, frame time, length, streams); connecting it to a filter that takes video or audio puts
// a splitter in between with a pin for each stream of the file, and rendering a pin adds a renderer of its type. The
// graph keeps the state that Run, Pause and Stop set and the position that a seek or a frame step sets and that Run
// advances with the clock at the rate set. No picture is shown, no sound played, no sample reaches the grabber and
// no event is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DirectShowLib
{
    /// <summary>DirectShow's Filter Graph Manager.</summary>
    public class FilterGraph : IGraphBuilder, IFilterGraph, IMediaControl, IMediaEventEx, IMediaPosition, IMediaSeeking,
        IVideoFrameStep, IVideoWindow, IBasicAudio, IBasicVideo
    {
        internal const int S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_ABORT = unchecked((int)0x80004004);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        internal const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        private const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        private const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
        private const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);

        /// <summary>MEDIATYPE_Stream: the bytes of a file, as its source gives them.</summary>
        private static readonly Guid Stream = new Guid(0xe436eb83, 0x524f, 0x11ce, 0x9f, 0x53, 0x00, 0x20, 0xaf, 0x0b, 0xa7, 0x70);

        private readonly List<IBaseFilter> filters = new List<IBaseFilter>();
        private Clip clip;
        private FilterState state = FilterState.Stopped;
        private double position;
        private double positionSetAt;
        private double rate = 1;
        private int volume;

        /// <summary>
        /// Only a RIFF AVI file gets a source here, and any other file returns
        /// VFW_E_INVALID_FILE_FORMAT. A missing file throws from FileStream. DirectShow instead
        /// picks a source filter by the file's type and returns a failure code.
        /// </summary>
        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            Clip file = Clip.Read(lpcwstrFileName);
            if (file == null)
                return VFW_E_INVALID_FILE_FORMAT;
            clip = file;
            Filter source = new Filter();
            source.AddPin(PinDirection.Output, Stream, file);
            ppFilter = source;
            return AddFilter(source, lpcwstrFilterName);
        }

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            filters.Add(pFilter);
            return 0;
        }

        public int EnumFilters(out IEnumFilters ppEnum)
        {
            ppEnum = new Enumeration(filters.ToArray());
            return 0;
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            Pin output = (Pin)ppinOut;
            Pin input = (Pin)ppinIn;
            if (output.Peer != null || input.Peer != null)
                return VFW_E_ALREADY_CONNECTED;
            // Pins connect here whenever their major types match, with no subtype or format
            // negotiation. The splitter below is the only filter ever inserted, whereas
            // DirectShow's intelligent connect searches the registered filters, such as decoders.
            if (output.MajorType == input.MajorType)
            {
                output.Peer = input;
                input.Peer = output;
                return 0;
            }
            if (output.MajorType != Stream)
                return VFW_E_CANNOT_CONNECT;
            // A splitter with a pin for each stream of the file goes between the source and the filter.
            Filter splitter = new Filter();
            AddFilter(splitter, "");
            Connect(output, splitter.AddPin(PinDirection.Input, Stream, null));
            if (output.Clip.HasVideo)
                splitter.AddPin(PinDirection.Output, MediaType.Video, output.Clip);
            if (output.Clip.HasAudio)
                splitter.AddPin(PinDirection.Output, MediaType.Audio, output.Clip);
            Pin stream = splitter.Pins.Find(p => p.Direction == PinDirection.Output && p.MajorType == input.MajorType);
            return stream == null ? VFW_E_CANNOT_CONNECT : Connect(stream, input);
        }

        public int Render(IPin ppinOut)
        {
            Pin output = (Pin)ppinOut;
            if (output.Peer != null)
                return VFW_E_ALREADY_CONNECTED;
            // A pin that is neither video nor audio, such as the source's own pin, is refused
            // here. DirectShow's Render would build the whole chain down to the renderers.
            if (output.MajorType != MediaType.Video && output.MajorType != MediaType.Audio)
                return VFW_E_CANNOT_RENDER;
            Filter renderer = new Filter();
            renderer.Renders = output.MajorType;
            AddFilter(renderer, "");
            return Connect(output, renderer.AddPin(PinDirection.Input, output.MajorType, null));
        }

        private bool Renders(Guid majorType)
        {
            return filters.Exists(f => f is Filter && ((Filter)f).Renders == majorType);
        }

        private static double Now
        {
            get { return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency; }
        }

        /// <summary>
        /// The position in seconds: the one last set, advanced by the clock at the rate while running, within the clip.
        /// </summary>
        private double Position
        {
            get { return Within(position + (state == FilterState.Running ? (Now - positionSetAt) * rate : 0)); }
            set
            {
                position = Within(value);
                positionSetAt = Now;
            }
        }

        private double Within(double time)
        {
            return Math.Max(0, Math.Min(time, clip == null ? 0 : clip.Duration));
        }

        public int Run()
        {
            Position = Position;
            state = FilterState.Running;
            return 0;
        }

        public int Pause()
        {
            Position = Position;
            state = FilterState.Paused;
            return 0;
        }

        public int Stop()
        {
            Position = Position;
            state = FilterState.Stopped;
            return 0;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = state;
            return 0;
        }

        public int get_Duration(out double pLength)
        {
            pLength = clip == null ? 0 : clip.Duration;
            return 0;
        }

        public int get_CurrentPosition(out double pllTime)
        {
            pllTime = Position;
            return 0;
        }

        public int put_CurrentPosition(double llTime)
        {
            Position = llTime;
            return 0;
        }

        public int SetRate(double dRate)
        {
            if (dRate <= 0)
                return E_INVALIDARG;
            Position = Position;
            rate = dRate;
            return 0;
        }

        public int CanStep(int bMultiple, object pStepObject)
        {
            return Renders(MediaType.Video) ? 0 : S_FALSE;
        }

        /// <summary>
        /// The position moves at once and no EC_STEP_COMPLETE event follows. In DirectShow the
        /// video renderer steps the frames and then signals completion.
        /// </summary>
        public int Step(int dwFrames, object pStepObject)
        {
            if (!Renders(MediaType.Video))
                return E_NOTIMPL;
            Position = Position + dwFrames * clip.FrameTime;
            return 0;
        }

        public int GetVideoSize(out int pWidth, out int pHeight)
        {
            bool shown = Renders(MediaType.Video);
            pWidth = shown ? clip.Width : 0;
            pHeight = shown ? clip.Height : 0;
            return shown ? 0 : E_NOTIMPL;
        }

        public int get_AvgTimePerFrame(out double pAvgTimePerFrame)
        {
            bool shown = Renders(MediaType.Video);
            pAvgTimePerFrame = shown ? clip.FrameTime : 0;
            return shown ? 0 : E_NOTIMPL;
        }

        public int get_Volume(out int plVolume)
        {
            plVolume = volume;
            return Renders(MediaType.Audio) ? 0 : E_NOTIMPL;
        }

        public int put_Volume(int lVolume)
        {
            if (!Renders(MediaType.Audio))
                return E_NOTIMPL;
            if (lVolume < -10000 || lVolume > 0)
                return E_INVALIDARG;
            volume = lVolume;
            return 0;
        }

        /// <summary>
        /// Always returns E_ABORT at once and ignores msTimeout, so EC_COMPLETE never arrives at
        /// the clip's end. DirectShow waits up to the timeout for a queued event.
        /// </summary>
        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            lEventCode = 0;
            lParam1 = lParam2 = IntPtr.Zero;
            return E_ABORT;
        }

        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2)
        {
            return 0;
        }

        /// <summary>
        /// Nothing is ever posted to the window here. DirectShow posts lMsg there whenever an event
        /// is queued.
        /// </summary>
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            return 0;
        }

        /// <summary>
        /// These window calls change nothing, and no video window exists. In DirectShow the video
        /// renderer styles, parents and places its window with them.
        /// </summary>
        public int put_WindowStyle(WindowStyle WindowStyle)
        {
            return 0;
        }

        public int put_Visible(OABool Visible)
        {
            return 0;
        }

        public int put_Owner(IntPtr Owner)
        {
            return 0;
        }

        public int put_MessageDrain(IntPtr Drain)
        {
            return 0;
        }

        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            return 0;
        }
    }

    /// <summary>DirectShow's Sample Grabber: an input pin of the media type set and an output pin.</summary>
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        private readonly Filter filter = new Filter();
        private readonly Pin input;
        private readonly Pin output;
        private Guid subType;

        public SampleGrabber()
        {
            input = filter.AddPin(PinDirection.Input, Guid.Empty, null);
            output = filter.AddPin(PinDirection.Output, Guid.Empty, null);
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            return filter.EnumPins(out ppEnum);
        }

        public int SetMediaType(AMMediaType pType)
        {
            if (input.Peer != null)
                return FilterGraph.VFW_E_ALREADY_CONNECTED;
            input.MajorType = output.MajorType = pType.majorType;
            subType = pType.subType;
            return 0;
        }

        /// <summary>
        /// The callback is neither kept nor called. DirectShow's Sample Grabber calls it with each
        /// sample that passes through.
        /// </summary>
        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            return 0;
        }

        /// <summary>The file's video in the subtype set, as 24-bit RGB (the player sets RGB24).</summary>
        public int GetConnectedMediaType(AMMediaType pType)
        {
            if (input.Peer == null)
                return FilterGraph.VFW_E_NOT_CONNECTED;
            Clip clip = input.Peer.Clip;
            VideoInfoHeader format = new VideoInfoHeader();
            format.AvgTimePerFrame = (long)(clip.FrameTime * 10000000);
            format.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            format.BmiHeader.Width = clip.Width;
            format.BmiHeader.Height = clip.Height;
            format.BmiHeader.Planes = 1;
            format.BmiHeader.BitCount = 24;
            format.BmiHeader.ImageSize = clip.Width * clip.Height * 3;
            pType.majorType = input.MajorType;
            pType.subType = subType;
            pType.fixedSizeSamples = true;
            pType.sampleSize = format.BmiHeader.ImageSize;
            pType.formatType = FormatType.VideoInfo;
            pType.formatSize = Marshal.SizeOf(format);
            pType.formatPtr = Marshal.AllocCoTaskMem(pType.formatSize);
            Marshal.StructureToPtr(format, pType.formatPtr, false);
            return 0;
        }
    }

    /// <summary>What the headers of an AVI file say: its video size and frame time, its length and its streams.</summary>
    internal class Clip
    {
        internal int Width;
        internal int Height;
        internal double FrameTime;
        internal double Duration;
        internal bool HasVideo;
        internal bool HasAudio;

        /// <summary>The headers of a RIFF AVI file (avih, strh), or null for another file.</summary>
        internal static Clip Read(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Stream stream = reader.BaseStream;
                if (stream.Length < 12 || FourCC(reader) != "RIFF" || reader.ReadUInt32() == 0 || FourCC(reader) != "AVI ")
                    return null;
                Clip clip = null;
                // The chunks of the header lists, up to the data list.
                while (stream.Position + 8 <= stream.Length)
                {
                    string id = FourCC(reader);
                    uint size = reader.ReadUInt32();
                    long next = stream.Position + size + (size & 1);
                    if (id == "LIST")
                    {
                        if (FourCC(reader) == "movi")
                            break;
                        continue;
                    }
                    if (id == "avih" && size >= 40)
                    {
                        clip = new Clip();
                        clip.FrameTime = reader.ReadInt32() / 1000000.0;
                        reader.ReadBytes(12);
                        clip.Duration = reader.ReadInt32() * clip.FrameTime;
                        reader.ReadBytes(12);
                        clip.Width = reader.ReadInt32();
                        clip.Height = reader.ReadInt32();
                    }
                    else if (id == "strh" && clip != null)
                    {
                        string type = FourCC(reader);
                        clip.HasVideo |= type == "vids";
                        clip.HasAudio |= type == "auds";
                    }
                    stream.Position = next;
                }
                return clip;
            }
        }

        private static string FourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }

    /// <summary>A filter of the graph (the file's source, its splitter, a renderer) with its pins.</summary>
    internal class Filter : IBaseFilter
    {
        internal readonly List<Pin> Pins = new List<Pin>();
        /// <summary>For a renderer, the major type it shows or plays.</summary>
        internal Guid Renders;

        internal Pin AddPin(PinDirection direction, Guid majorType, Clip clip)
        {
            Pin pin = new Pin();
            pin.Direction = direction;
            pin.MajorType = majorType;
            pin.Clip = clip;
            Pins.Add(pin);
            return pin;
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new Enumeration(Pins.ToArray());
            return 0;
        }
    }

    internal class Pin : IPin
    {
        internal PinDirection Direction;
        internal Guid MajorType;
        /// <summary>The file whose stream the pin gives.</summary>
        internal Clip Clip;
        internal Pin Peer;

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Peer;
            return Peer == null ? FilterGraph.VFW_E_NOT_CONNECTED : 0;
        }

        public int QueryDirection(out PinDirection pPinDir)
        {
            pPinDir = Direction;
            return 0;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MajorType;
            ppEnum = new Enumeration(new AMMediaType[] { mediaType });
            return 0;
        }
    }

    /// <summary>Hands out the items one at a time.</summary>
    internal class Enumeration : IEnumFilters, IEnumPins, IEnumMediaTypes
    {
        private readonly object[] items;
        private int next;

        internal Enumeration(object[] items)
        {
            this.items = items;
        }

        /// <summary>
        /// Hands out at most one item per call, whatever count is asked, and never writes
        /// pcFetched. DirectShow's enumerators fill up to the count and report how many they
        /// fetched.
        /// </summary>
        private int Next(object[] into)
        {
            if (next == items.Length)
                return FilterGraph.S_FALSE;
            into[0] = items[next++];
            return 0;
        }

        public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
        {
            return Next(ppFilter);
        }

        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            return Next(ppPins);
        }

        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            return Next(ppMediaTypes);
        }
    }

    public enum EventCode
    {
        Complete = 0x01
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    public enum OABool
    {
        False = 0
    }

    public interface IFilterGraph
    {
        int EnumFilters(out IEnumFilters ppEnum);
    }

    public interface IEnumFilters
    {
        int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int GetState(int msTimeout, out FilterState pfs);
    }

    public interface IMediaEventEx
    {
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    public interface IVideoWindow
    {
        int put_WindowStyle(WindowStyle WindowStyle);
        int put_Visible(OABool Visible);
        int put_Owner(IntPtr Owner);
        int put_MessageDrain(IntPtr Drain);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
    }

    public interface IBasicAudio
    {
        int put_Volume(int lVolume);
        int get_Volume(out int plVolume);
    }
}
