/*
 * A progress window that turns every sound line of a SubjectCollectionControl into speech and
 * writes each one as an Ogg Vorbis file in an output folder. BeginGenerateSpeech counts the work
 * and starts a DispatcherTimer. Each tick of GenerateSpeechThread performs one step, moving a
 * cursor made of subject, line and sound indexes. A synthesizing step renders the text with
 * SpeechSynthesizer into a WAV memory stream, which EncodeToOgg compresses through libvorbis and
 * libogg. The cancel and Done buttons end the run and close the window.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Security;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for GenerateSpeech.xaml
    /// </summary>
    public partial class GenerateSpeech : Window
    {
        /// <summary>
        /// Set by the cancel button and read on the next tick, which then stops the timer and
        /// closes the window.
        /// </summary>
        private volatile bool        mbShouldStop  = false;
        /// <summary>
        /// Total sounds expected, summed once in BeginGenerateSpeech. mlCount counts the sounds
        /// processed so far.
        /// </summary>
        private volatile int         mlMaxNum      = 0;
        private volatile int         mlCount       = 0;
        /// <summary>
        /// mlSubject, mlLine and mlSound form the cursor that each tick advances. They only grow or
        /// reset to zero, so one window walks the collection once.
        /// </summary>
        private volatile int         mlSubject     = 0;
        private volatile int         mlLine        = 0;
        private volatile int         mlSound       = 0;
        /// <summary>
        /// When true, sounds whose HasChanged returns false are skipped.
        /// </summary>
        private volatile bool        mbChangedOnly = false;

        /// <summary>
        /// Becomes true only once the timer has stopped, which lets the cancel button close the
        /// window directly.
        /// </summary>
        private bool                 mbCancelAllowed = false;

        private SubjectCollectionControl mControl;
        private string                   msOutputFolder;

        public GenerateSpeech()
        {
            InitializeComponent();
        }

        public void BeginGenerateSpeech(SubjectCollectionControl apControl, string asOutputFolder, bool abOnlyChanged)
        {
            mControl      = apControl;
            msOutputFolder = asOutputFolder; 
            mbChangedOnly = abOnlyChanged;

            int lSubjectNum = mControl.GetSubjectCount();
            for (int s = 0; s < lSubjectNum; ++s)
            {
                SubjectControl subject = mControl.GetSubject(s);
                int lLineNum = subject.GetLineNum();
                for (int l = 0; l < lLineNum; ++l)
                {
                    VoiceControl line = subject.GetLine(l);
                    // Counts through GetSoundNum with the changed-only flag, so the total reflects
                    // the same filter that later skips sounds.
                    mlMaxNum += line.GetSoundNum(mbChangedOnly);
                }
            }
            
            // max num is correct only now, so hack around updating the progress bar
            mLblProgress.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new MethodInvoker(
                    delegate()
                    {
                        mLblProgress.Content = "Progress: " + mlCount + " / " + mlMaxNum;
                    }));
            mBarProgress.Dispatcher.Invoke(
    System.Windows.Threading.DispatcherPriority.Normal,
    new MethodInvoker(
        delegate ()
        {
            mBarProgress.Maximum = mlMaxNum;
            mBarProgress.Minimum = mlCount;
        }));

            // A 1 ms DispatcherTimer runs the work in small steps on the dispatcher. Between
            // sounds the window can repaint and respond to the cancel button.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += GenerateSpeechThread;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            timer.Start();
        }
        
        /// <summary>
        /// Each call does exactly one thing: finish, move to the next subject, move to the next
        /// line, skip an unchanged sound, or synthesize and encode one sound. Returning early after
        /// moving the cursor lets the next tick continue from the new position.
        /// </summary>
        private void GenerateSpeechThread(object sender, EventArgs e)
        {
            int lSubjectNum = mControl.GetSubjectCount();
            // On finish or cancel the timer is stopped so no further ticks run. A cancel also
            // closes the window, while a normal finish only enables Done.
            if (mlSubject >= lSubjectNum || mbShouldStop)
            {
                if (mbShouldStop)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new MethodInvoker(
                            delegate ()
                            {
                                Close();
                            }));
                }
                mbCancelAllowed = true;

                (sender as DispatcherTimer).Stop();

                mBtnDone.IsEnabled = true;
                return;
            }

            // A fresh synthesizer and stream are created on every tick and disposed at its end,
            // including on the early returns that only move the cursor.
            using (SpeechSynthesizer synth = new SpeechSynthesizer())
            using (MemoryStream memoryStream = new MemoryStream())
            {
                SubjectControl subject = mControl.GetSubject(mlSubject);
                string sSubjectName = subject.GetSubjectName();
                int lLineNum = subject.GetLineNum();
                if(mlLine >= lLineNum)
                {
                    mlSubject++;
                    mlLine = 0;
                    return;
                }

                VoiceControl line = subject.GetLine(mlLine);
                string sOutput = sSubjectName + "_"; // e.g. "Thing_"
                int lSoundNum = line.GetSoundNum(false);
                // Line and sound numbers are 1-based and zero-padded to three digits. From 1000
                // upward they are written unpadded and the name grows wider.
                int lLineAdd = (mlLine + 1);
                if(lLineAdd < 10)
                {
                    sOutput += "00" + lLineAdd; // "Thing_001"
                }
                else if(lLineAdd < 100)
                {
                    sOutput += "0" + lLineAdd; // "Thing_010"
                }
                else
                {
                    sOutput += lLineAdd; // "Thing_100"
                }

                if(mlSound >= lSoundNum)
                {
                    mlLine++;
                    mlSound = 0;
                    return;
                }

                Character c = line.GetCharacter();
                if(c != null)
                {
                    sOutput += "_" + c.msName; // "Thing_001_Kevin"
                }
                else
                {
                    // Without a character the name part is empty, which leaves two adjacent
                    // underscores. For example, subject "Door" with line index 2 and sound index 0
                    // becomes Door_003__001.ogg.
                    sOutput += "_"; // "Thing_001_"
                }

                SoundControl sound = line.GetSound(mlSound);
                // In changed-only mode an unchanged sound is skipped without counting toward
                // progress.
                if(!sound.HasChanged() && mbChangedOnly)
                {
                    mlSound++;
                    return;
                }
                string sSoundOutput = sOutput + "_";
                int lSoundAdd = mlSound + 1;
                if (lSoundAdd < 10)
                {
                    sSoundOutput += "00" + lSoundAdd; // "Thing_001_Kevin_001"
                }
                else if (lSoundAdd < 100)
                {
                    sSoundOutput += "0" + lSoundAdd; // "Thing_001_Kevin_010"
                }
                else
                {
                    sSoundOutput += lSoundAdd; // "Thing_001_Kevin_100"
                }

                SpeechAudioFormatInfo audioform = new SpeechAudioFormatInfo(EncodingFormat.Pcm, 44100, 16, 1, 16000, 2, null);

                // If the character's voice name cannot be selected, the exception is swallowed and
                // the synthesizer keeps its default voice.
                if (c != null)
                {
                    try
                    {
                        synth.SelectVoice(c.msVoice);
                    }catch(Exception)
                    {
                    }
                }
                synth.SetOutputToWaveStream(memoryStream);
                // Speak blocks until the whole text has been written into memoryStream as WAV
                // data, which EncodeToOgg then reads.
                synth.Speak(sound.GetLine());

                // The file is named subject_line_character_sound.ogg inside msOutputFolder.
                // FileMode.Create in EncodeToOgg overwrites any existing file of that name.
                EncodeToOgg(memoryStream, Path.Combine(msOutputFolder, sSoundOutput + ".ogg"));

                synth.SetOutputToNull();

                memoryStream.Position = 0;
                memoryStream.SetLength(0);

                // Progress advances after every encode attempt, including one where EncodeToOgg
                // showed an error or returned early.
                mlCount++;
                mLblProgress.Dispatcher.Invoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                   new MethodInvoker(
                       delegate ()
                       {
                           mLblProgress.Content = "Progress: " + mlCount + " / " + mlMaxNum;
                       }));
                mBarProgress.Dispatcher.Invoke(
System.Windows.Threading.DispatcherPriority.Normal,
new MethodInvoker(
   delegate ()
   {
       mBarProgress.Maximum = mlMaxNum;
       mBarProgress.Value = mlCount;
   }));
                // Advancing the sound index last means the next tick handles the following sound
                // or, once past the end, moves to the next line.
                mlSound++;
            }
        }

        /// <summary>
        /// Copies alLength bytes one at a time from native memory into the writer, walking the
        /// pointer forward.
        /// </summary>
        unsafe void WriteBytes(BinaryWriter apFile, IntPtr apPtr, int alLength)
        {
            byte* ptr = (byte*)apPtr.ToPointer();
            while (alLength-- > 0)
            {
                apFile.Write(*ptr++);
            }
        }
        /// <summary>
        /// Encodes the 16-bit mono PCM in apStream into an Ogg Vorbis file at asOutput. It sets up
        /// the encoder, writes the three header packets on their own pages, then feeds samples in
        /// chunks and drains blocks, packets and pages until the end-of-stream page is written. The
        /// native clear calls come after both try blocks, so they also run when an exception was
        /// shown.
        /// </summary>
        unsafe void EncodeToOgg(MemoryStream apStream, string asOutput)
        {
            ogg_stream_state oggStreamState = new ogg_stream_state();
            ogg_page oggPage = new ogg_page();
            ogg_packet oggPacket = new ogg_packet();
            vorbis_info vorbisInfo = new vorbis_info();
            vorbis_dsp_state vorbisDspState = new vorbis_dsp_state();
            vorbis_block vorbisBlock = new vorbis_block();
            vorbis_comment vorbisComment = new vorbis_comment();

            // Reading starts past the stream's first 44 bytes, so lWavDataLen counts only the
            // bytes after them.
            apStream.Position = 44;

            int lWavDataLen = (int)(apStream.Length - apStream.Position);

            NativeMethods.vorbis_info_init(ref vorbisInfo);
            // Sets one channel and variable bitrate at quality 0.4. If the encoder rejects these
            // settings, the method returns before any file is opened.
            if (NativeMethods.vorbis_encode_init_vbr(ref vorbisInfo, 1, 22050, 0.4f) != 0)
            {
                return;
            }
            NativeMethods.vorbis_analysis_init(ref vorbisDspState, ref vorbisInfo);
            NativeMethods.vorbis_block_init(ref vorbisDspState, ref vorbisBlock);

            // This is the stream serial number, which every page of the file carries.
            NativeMethods.ogg_stream_init(ref oggStreamState, 1337);

            ogg_packet headerA = new ogg_packet();
            ogg_packet headerB = new ogg_packet();
            ogg_packet headerC = new ogg_packet();
            NativeMethods.vorbis_comment_init(ref vorbisComment);
            NativeMethods.vorbis_comment_add_tag(ref vorbisComment, "ENCODER", "VoiceHandler");
            
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(asOutput, FileMode.Create)))
                {
                    // headerout produces the identification, comment and codebook packets. The
                    // comment packet carries the ENCODER tag added above.
                    NativeMethods.vorbis_analysis_headerout(
                        ref vorbisDspState,
                        ref vorbisComment,
                        ref headerA,
                        ref headerB,
                        ref headerC);

                    NativeMethods.ogg_stream_packetin(ref oggStreamState, ref headerA);
                    NativeMethods.ogg_stream_packetin(ref oggStreamState, ref headerB);
                    NativeMethods.ogg_stream_packetin(ref oggStreamState, ref headerC);

                    while (true)
                    {
                        // Flushing forces the headers out as complete pages before any audio. The
                        // loop repeats until flush returns 0, meaning nothing is left.
                        int result = NativeMethods.ogg_stream_flush(ref oggStreamState, ref oggPage);
                        if (result == 0)
                            break;
                        WriteBytes(writer, oggPage.header, oggPage.header_len);
                        WriteBytes(writer, oggPage.body, oggPage.body_len);
                    }

                    int eos = 0;
                    int samples = 0;
                    while (eos == 0)
                    {
                        try
                        {
                            bool isEos = false;

                            if (apStream.Position == apStream.Length)
                            {
                                // Writing 0 samples tells libvorbis the input is finished, so the
                                // drain loop below can emit the final pages.
                                NativeMethods.vorbis_analysis_wrote(ref vorbisDspState, 0);
                                isEos = true;
                            }
                            else
                            {
                                // Requests space for 1024 samples per channel but fills at most
                                // 512. buffer points to per-channel float arrays, and *ptr is
                                // channel 0, the only channel.
                                IntPtr buffer = NativeMethods.vorbis_analysis_buffer(ref vorbisDspState, 1024);

                                float** ptr = (float**)buffer.ToPointer();

                                int i = 0;
                                // samples counts across all chunks, so reading stops after
                                // lWavDataLen / 2 samples in total.
                                for (; i < 512 && samples < lWavDataLen / 2; ++samples,++i)
                                {
                                    // Two little-endian bytes are read as a signed 16-bit value
                                    // and scaled to the range -1 to 1. For example, bytes 0x00,
                                    // 0xC0 give 0xC000, which casts to -16384 and is stored as
                                    // -0.5.
                                    short val = (short)(apStream.ReadByte() | (apStream.ReadByte() << 8));
                                    (*ptr)[i] = val / 32768.0f;
                                }

                                NativeMethods.vorbis_analysis_wrote(ref vorbisDspState, i);
                            }

                            // Drains every ready block: each is analysed into a packet and passed
                            // to the bitrate manager. The resulting packets go into the Ogg
                            // stream, and any completed page is written out.
                            while (NativeMethods.vorbis_analysis_blockout(ref vorbisDspState, ref vorbisBlock) == 1)
                            {
                                NativeMethods.vorbis_analysis(ref vorbisBlock, ref oggPacket);
                                NativeMethods.vorbis_bitrate_addblock(ref vorbisBlock);

                                while (NativeMethods.vorbis_bitrate_flushpacket(ref vorbisDspState, ref oggPacket) == 1)
                                {
                                    NativeMethods.ogg_stream_packetin(ref oggStreamState, ref oggPacket);
                                    while (eos == 0)
                                    {
                                        if (NativeMethods.ogg_stream_pageout(ref oggStreamState, ref oggPage) == 0)
                                            break;

                                        WriteBytes(writer, oggPage.header, oggPage.header_len);
                                        WriteBytes(writer, oggPage.body, oggPage.body_len);

                                        // The eos page is the last one, and seeing it ends both
                                        // the page loop and the outer loop.
                                        if (NativeMethods.ogg_page_eos(ref oggPage) == 1)
                                        {
                                            eos = 1;
                                        }
                                    }
                                }
                            }

                            // After the end of input has been signalled, the loop ends even if no
                            // eos page appeared in this pass.
                            if(isEos)
                            {
                                eos = 1;
                            }
                        }
                        catch (Exception exc)
                        {
                            // An error during encoding is reported and ends the loop. The bytes
                            // written so far stay in the file, which is closed when the using
                            // block exits.
                            MessageBox.Show("Error: " + exc.Message + "\n\n" + exc.Source, "Error");
                            eos = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.Message + "\n\n" + e.Source, "Error");
            }

            // Frees what libogg and libvorbis allocated for this sound.
            NativeMethods.ogg_stream_clear(ref oggStreamState);
            NativeMethods.vorbis_block_clear(ref vorbisBlock);
            NativeMethods.vorbis_dsp_clear(ref vorbisDspState);
            NativeMethods.vorbis_comment_clear(ref vorbisComment);
            NativeMethods.vorbis_info_clear(ref vorbisInfo);
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // While sounds are still being generated this only sets the flag, and the next tick
            // closes the window. After generation has finished, it closes at once.
            mbShouldStop = true;
            if(mbCancelAllowed)
            {
                Close();
            }
        }

        private void mBtnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        
    }
}
