/*
 * Fills one drop-down with audio format labels for the codecs a device reports. It then preselects
 * the label matching the current stream format and bitrate, and later turns the chosen label back
 * into a StreamFormat and a bitrate. LoadAudioFormats must run first, because both getters read
 * SelectedItem and parse its text. The label spellings in the static arrays, the switch and the
 * getters must therefore stay in step.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoSource;

#endregion

namespace Peldatro.BDSeries
{
    public partial class AudioSettings : UserControl
    {
        /// <summary>
        /// The getters parse these exact label strings, and the number inside the brackets is read
        /// back as the bitrate.
        /// </summary>
        private static readonly object[] G711 =
            {
                "G.711 (ulaw)", "G.711 (alaw)"
            };

        private static readonly object[] G726 =
            {
                "G.726 (16000)", "G.726 (24000)", "G.726 (32000)", "G.726 (40000)"
            };

        private static readonly object[] PCM =
            {
                "PCM (128000)", "PCM (256000)", "PCM (384000)", "PCM (768000)"
            };

        private static readonly object[] AAC =
            {
                "AAC"
            };

        public AudioSettings()
        {
            InitializeComponent();
        }

        public void LoadAudioFormats(List<string> AudioCodecs, StreamFormat streamFormat, uint audioBitrate)
        {
            // Codec names are matched case-sensitively. An unknown name adds nothing, and a name
            // listed twice adds its labels twice.
            foreach (var cod in AudioCodecs)
            {
                if (cod == "g711")
                {
                    cbAudioFormat.Items.AddRange(G711);
                }
                else if (cod == "g726")
                {
                    cbAudioFormat.Items.AddRange(G726);
                }
                else if (cod == "pcm")
                {
                    cbAudioFormat.Items.AddRange(PCM);
                }
                else if (cod == "aac")
                {
                    cbAudioFormat.Items.AddRange(AAC);
                }
            }

            switch (streamFormat)
            {
                case StreamFormat.PCMU:
                    cbAudioFormat.SelectedItem = "G.711 (ulaw)";
                    break;
                case StreamFormat.PCMA:
                    cbAudioFormat.SelectedItem = "G.711 (alaw)";
                    break;
                case StreamFormat.Pcm:
                    // The label is rebuilt from the bitrate, so 256000 gives "PCM (256000)". A
                    // bitrate with no matching label leaves nothing selected, and the step after
                    // the switch handles that.
                    cbAudioFormat.SelectedItem = "PCM (" + audioBitrate + ")";
                    break;
                case StreamFormat.G726:
                    cbAudioFormat.SelectedItem = "G.726 (" + audioBitrate + ")";
                    break;
                case StreamFormat.G729:
                    cbAudioFormat.SelectedItem = "AAC";
                    break;
                case StreamFormat.Mp3:
                    break;
                case StreamFormat.Adpcm:
                    break;
            }

            // Falls back to the first item when the stream format matched no label or hit a case
            // that selects nothing.
            if (cbAudioFormat.SelectedIndex == -1 && cbAudioFormat.Items.Count > 0)
            {
                cbAudioFormat.SelectedIndex = 0;
            }

            // With no recognised codec the box gets a single disabled placeholder, so the getters
            // still find a selected item to read.
            if (cbAudioFormat.Items.Count < 1)
            {
                cbAudioFormat.Items.Add(Messages.NotSupported);
                cbAudioFormat.SelectedIndex = 0;
                cbAudioFormat.Enabled = false;
            }
        }

        public StreamFormat GetAudioAudioFormat()
        {
            var format = StreamFormat.H264;
            var sFormat = cbAudioFormat.SelectedItem.ToString();

            // The checks run in order and the first substring match wins. The ulaw and alaw tests
            // come before the G.726 and PCM tests.
            if (sFormat.Contains("ulaw"))
            {
                format = StreamFormat.PCMU;
            }
            else if (sFormat.Contains("alaw"))
            {
                format = StreamFormat.PCMA;
            }
            else if (sFormat.Contains("G.726"))
            {
                format = StreamFormat.G726;
            }
            else if (sFormat.Contains("PCM"))
            {
                format = StreamFormat.Pcm;
            }
            else if (sFormat.Contains("AAC"))
            {
                format = StreamFormat.G729;
            }
            return format;
        }

        public uint GetAudioBitrate()
        {
            uint bitrate = 0;
            var sFormat = cbAudioFormat.SelectedItem.ToString();

            // The bitrate is cut from a fixed position in the label. "G.726 (16000)" with
            // Substring(7, 5) gives "16000", and "PCM (128000)" with Substring(5, 6) gives
            // "128000". A label matching no branch leaves 0.
            if (sFormat.Contains("G.726"))
            {
                bitrate = Convert.ToUInt32(((string)cbAudioFormat.SelectedItem).Substring(7, 5));
            }
            else if (sFormat.Contains("PCM"))
            {
                bitrate = Convert.ToUInt32(((string)cbAudioFormat.SelectedItem).Substring(5, 6));
            }
            else if (sFormat.Contains("AAC"))
            {
                bitrate = 128000;
            }
            return bitrate;
        }

        public void SetDefaultAudioSettings()
        {
            if (cbAudioFormat.Items.Count > 0)
            {
                cbAudioFormat.SelectedIndex = 0;
            }
        }


    }
}
