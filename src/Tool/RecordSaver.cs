/*
 * Records a player's decoded audio into 16-bit PCM WAV files. When the player raises OnAudioStart
 * for an MP3 or OGG record, a file named after the artist and title is opened with 44 zeroed
 * header bytes. Update then plays a streaming AudioClip on this object's AudioSource. The clip's
 * read callback copies bytes from the player's DataStream into the file and outputs silence.
 * OnAudioEnd or OnDisable calls closeFile, which seeks back and fills in the header with the final
 * sizes. SaveFile writes a whole byte buffer through the same fileStream field, so it finalizes
 * any recording in progress.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Tool
{
    /// <summary>Saves the recorded audio output as .wav.</summary>
    [RequireComponent(typeof(AudioSource))]
    [HelpURL("https://www.vendor.example/media/data/assets/DJ/api/record_saver.html")]
    public class RecordSaver : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Start and the Player setter set the capture and internal-codec flags on this player, so
        /// that DataStream is filled.
        /// </summary>
        [FormerlySerializedAs("Player")][Tooltip("Origin Player.")][SerializeField] private BasePlayer player;

        [FormerlySerializedAs("SilenceSource")][Tooltip("Silence the origin (default: false).")][SerializeField] private bool silenceSource;

        [FormerlySerializedAs("OutputPath")][Tooltip("Output path for the audio files.")][SerializeField] private string outputPath;

        private FileStream fileStream;

        private AudioSource audioSource;

        private bool recOutput;
        /// <summary>
        /// This is our own read offset into Player.DataStream, kept apart from the stream position
        /// the player itself uses.
        /// </summary>
        private long dataPosition;
        private string fileName;

        /// <summary>
        /// True while no streaming clip is playing; Update starts one clip per playback only when
        /// this is set.
        /// </summary>
        private bool stopped = true;

        /// <summary>
        /// The size of a canonical PCM WAV header: placeholder bytes are reserved here and
        /// overwritten by closeFile.
        /// </summary>
        private const int HEADER_SIZE = 44;

        private const float RESCALE_FACTOR = 32767f; //float to Int16

        private const string extension = ".wav";

        #endregion


        #region Properties

        /// <summary>Origin Player.</summary>
        public BasePlayer Player
        {
            get => player;
            set
            {
                // Resetting stopped lets Update start a new clip for the new player; unregistering
                // before the swap detaches the handlers from the old player.
                stopped = true;
                unregister();

                player = value;

                register();

                if (Player != null)
                {
                    Player.CaptureDataStream = true;
                    Player.ForceInternalMP3Codec = true;
                    Player.ForceInternalOGGCodec = true;
                }
            }
        }

        /// <summary>Silence the origin (default: false).</summary>
        public bool SilenceSource
        {
            get => silenceSource;
            // The value is stored and also pushed to Player.isMuted, so Player must be non-null
            // when this is set.
            set => Player.isMuted = silenceSource = value;
        }

        /// <summary>Output path for the audio files.</summary>
        public string OutputPath
        {
            get => outputPath;
            set => outputPath = FileHelper.ValidatePath(value);
        }

        #endregion


        #region MonoBehaviour methods

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            // Stops the AudioSource from playing anything before Update assigns the streaming
            // clip.
            audioSource.playOnAwake = false;

            audioSource.Stop();
        }

        private void Start()
        {
            if (Player == null)
            {
                Debug.LogWarning("No 'Player' added to the RecordSaver!", this);
            }
            else
            {
                Player.CaptureDataStream = true;
                Player.ForceInternalMP3Codec = true;
                player.ForceInternalOGGCodec = true;
            }

            if (string.IsNullOrEmpty(OutputPath))
                Debug.LogWarning("No 'OutputPath' added to the RecordSaver, saving in the project root!", this);
        }

        private void Update()
        {
            if (Player != null && Player.isAudioPlaying)
            {
                // Starts once per playback (guarded by stopped) and only for MP3 or OGG records,
                // matching onAudioStart.
                if (stopped && (Player.Record.Format == AudioFormat.MP3 || Player.Record.Format == AudioFormat.OGG))
                {
                    stopped = false;

                    if (Player.DataStream != null)
                        dataPosition = Player.DataStream.Position;

                    // The clip is a driver: Unity calls readPCMData whenever it needs samples,
                    // which pulls data from the player regularly.
                    AudioClip ac = AudioClip.Create(Player.Record.Name, Player.Samples, Player.Channels, Player.SampleRate, true, readPCMData);
                    audioSource.clip = ac;
                    audioSource.Play();

                    Player.isMuted = silenceSource;
                }
            }
            else if (!stopped)
            {
                // When playback stops, the clip is dropped and stopped is reset so the next
                // playback creates a fresh clip.
                audioSource.Stop();
                audioSource.clip = null;
                stopped = true;
            }
        }

        private void OnEnable()
        {
            register();
        }

        private void OnDisable()
        {
            unregister();
            // Finalizes the header, so a recording cut off by disabling still gives a valid WAV
            // file.
            closeFile();
            audioSource.Stop();
            audioSource.clip = null;
            stopped = true;
        }

        private void OnValidate()
        {
            if (!string.IsNullOrEmpty(OutputPath))
                OutputPath = FileHelper.ValidatePath(OutputPath);
        }

        #endregion


        #region Public methods

        public void SaveFile(Stream stream, string fname = null)
        {
            // Reads the whole stream into memory first, then uses the byte-array overload.
            SaveFile(stream.CTReadFully(), fname);
        }

        public void SaveFile(byte[] data, string fname = null)
        {
            string fullFile;

            if (string.IsNullOrEmpty(fname))
            {
                // The default name is the asset name, " - ", a timestamp as yyyyMMdd HH_mm_ss,
                // then ".wav".
                string filename = string.Format("{0} - {1:yyyyMMdd HH_mm_ss}{2}", Constants.ASSET_NAME, DateTime.Now, extension);
                fullFile = FileHelper.ValidateFile(OutputPath + filename);
            }
            else
            {
                // The extension is added only when it is missing, e.g. "song" becomes "song.wav"
                // and "song.wav" stays as it is.
                fullFile = FileHelper.ValidateFile(OutputPath + (fname.CTEndsWith(extension) ? fname : fname + extension));
            }

            // Closes a file that is still open.
            if (fileStream?.CanWrite == true)
            {
                // Finalizes an ongoing recording. This also clears recOutput, so no further
                // streamed bytes go into the new file.
                closeFile();
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullFile));
                fileStream = new FileStream(fullFile, FileMode.Create);

                //Reserving space in the file for the WAVE-header
                for (int ii = 0; ii < HEADER_SIZE; ii++)
                {
                    fileStream.WriteByte(0);
                }

                // The bytes are written as they are; closeFile takes channels and sample rate from
                // the current Player, so the data should match them.
                write(data, data.Length);

                //Closing the file
                closeFile();
            }
            catch (Exception ex)
            {
                Debug.LogError("Could not open or write file '" + fullFile + "': " + ex, this);
                return;
            }
        }

        #endregion


        #region Private methods

        private void register()
        {
            if (Player != null)
            {
                // Paired with unregister; called from OnEnable and from the Player setter.
                Player.OnAudioStart += onAudioStart;
                Player.OnAudioEnd += onAudioEnd;
            }
        }

        private void unregister()
        {
            if (Player != null)
            {
                Player.OnAudioStart -= onAudioStart;
                Player.OnAudioEnd -= onAudioEnd;
            }
        }

        private void openFile()
        {
            if (Config.DEBUG) Debug.Log("openFile: " + fileName, this);

            if (!string.IsNullOrEmpty(fileName))
            {
                // Closes a file that is still open.
                if (fileStream?.CanWrite == true)
                {
                    closeFile();
                }

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    fileStream = new FileStream(fileName, FileMode.Create);

                    //Reserving space in the file for the WAVE-header
                    for (int ii = 0; ii < HEADER_SIZE; ii++)
                    {
                        fileStream.WriteByte(0);
                    }

                    // Set only after the header placeholder is written; readPCMData appends data
                    // only while this is true.
                    recOutput = true;
                }
                catch (Exception ex)
                {
                    Debug.LogError("Could not open file '" + fileName + "': " + ex, this);
                    return;
                }
            }
            else
            {
                Debug.LogWarning("Could not open file - 'fileName' is null or empty!");
            }
        }

        private void write(byte[] bytesData, int count)
        {
            // Without a writable stream, the write is silently skipped.
            if (fileStream?.CanWrite == true)
            {
                try
                {
                    fileStream.Write(bytesData, 0, count);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Could write to file '" + fileName + "': " + ex, this);
                    return;
                }
            }
        }

        /// <summary>Closes the WAV-file.</summary>
        private void closeFile()
        {
            if (Config.DEBUG) Debug.Log("closeFile", this);

            // Cleared first so streaming writes stop even if writing the header fails.
            recOutput = false;

            if (fileStream?.CanWrite == true)
            {
                try
                {
                    fileStream.Seek(0, SeekOrigin.Begin);

                    //RIFF
                    byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
                    fileStream.Write(riff, 0, 4);

                    // RIFF chunk size is the file length minus the 8 bytes of "RIFF" and this
                    // field, e.g. 1000 data bytes give 1044 - 8 = 1036.
                    byte[] chunkSize = BitConverter.GetBytes(fileStream.Length - 8);
                    fileStream.Write(chunkSize, 0, 4);

                    byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
                    fileStream.Write(wave, 0, 4);

                    byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
                    fileStream.Write(fmt, 0, 4);

                    // A fmt chunk of 16 bytes with format 1 marks plain integer PCM.
                    byte[] subChunk1 = BitConverter.GetBytes(16);
                    fileStream.Write(subChunk1, 0, 4);

                    var audioFormat = BitConverter.GetBytes((ushort)1);
                    fileStream.Write(audioFormat, 0, 2);

                    // Only the first two bytes of the converted value are written, as the channel
                    // count field.
                    byte[] numChannels = BitConverter.GetBytes(Player.Channels);
                    fileStream.Write(numChannels, 0, 2);

                    byte[] sampleRate = BitConverter.GetBytes(Player.SampleRate);
                    fileStream.Write(sampleRate, 0, 4);

                    // Bytes per second for 16-bit samples, e.g. 44100 Hz × 2 channels × 2 bytes =
                    // 176400; blockAlign is one frame, 4 bytes for stereo.
                    byte[] byteRate = BitConverter.GetBytes(Player.SampleRate * Player.Channels * 2);
                    fileStream.Write(byteRate, 0, 4);

                    ushort blockAlign = (ushort)(Player.Channels * 2);
                    fileStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

                    ushort bps = 16;
                    byte[] bitsPerSample = BitConverter.GetBytes(bps);
                    fileStream.Write(bitsPerSample, 0, 2);

                    byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
                    fileStream.Write(datastring, 0, 4);

                    // Data chunk size is everything after the 44-byte header.
                    byte[] subChunk2 = BitConverter.GetBytes(fileStream.Length - HEADER_SIZE);
                    fileStream.Write(subChunk2, 0, 4);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Could not write header for file '" + fileName + "': " + ex, this);
                    return;
                }
                finally
                {
                    // Runs even after a header error, so the file handle is released in either
                    // case.
                    try
                    {
                        fileStream.Close();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Could not close file '" + fileName + "': " + ex, this);
                    }

                    fileStream.Dispose();
                }
            }
        }

        private void readPCMData(float[] data)
        {
            if (data != null)
            {
                // Requests 2 bytes per float sample asked for by the AudioSource, i.e. 16-bit
                // samples.
                if (Player.isAudioPlaying && Player.DataStream != null)
                {
                    byte[] b = new byte[data.Length * 2];

                    // The player's stream position is saved and restored around our read, so the
                    // player's own reading is not moved.
                    long bak = Player.DataStream.Position;
                    Player.DataStream.Position = dataPosition;
                    int count;

                    if ((count = Player.DataStream.Read(b, 0, b.Length)) > 0)
                    {
                        if (recOutput)
                            write(b, count);

                        // Advances by the bytes actually read, which may be fewer than requested
                        // near the end of the buffered data.
                        dataPosition += count;
                    }

                    Player.DataStream.Position = bak;
                }

                // Overwrites the buffer with zeros, so this AudioSource always outputs silence and
                // only the file receives the audio.
                Array.Copy(new float[data.Length], 0, data, 0, data.Length);
            }
        }

        private void onAudioStart(Model.Record record)
        {
            if (Config.DEBUG) Debug.Log("onAudioStart: " + record, this);

            if (record.Format == AudioFormat.MP3 || record.Format == AudioFormat.OGG)
            {
                string filename = record.Artist + " - " + record.Title + extension;
                // Example: artist "A" and title "B" give "A - B.wav" appended to OutputPath, then
                // validated.
                fileName = FileHelper.ValidateFile(OutputPath + filename);

                openFile();
            }
            else
            {
                Debug.LogWarning("Only MP3 and OGG-records are supported: " + record, this);
            }
        }

        private void onAudioEnd(Model.Record record)
        {
            if (Config.DEBUG) Debug.Log("onAudioEnd", this);

            // Writes the final header and closes the file; the Update loop tears down the clip
            // separately.
            closeFile();
        }

        #endregion
    }
}
