// Replacement for Pencil.Gaming's sound part, written for this game: a PCM WAV sound read from a
// stream and played through OpenAL Soft (libopenal.so.1), on one device and context for the program.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Pencil.Gaming.Audio
{
    public sealed class Sound : IDisposable
    {
        private const String Lib = "libopenal.so.1";
        private const Int32 AlBuffer = 0x1009;

        private static IntPtr device;
        private static IntPtr context;
        private static Int32 open;

        private UInt32 buffer;
        private UInt32 source;

        [DllImport(Lib)] private static extern IntPtr alcOpenDevice(String name);
        [DllImport(Lib)] private static extern IntPtr alcCreateContext(IntPtr device, IntPtr attributes);
        [DllImport(Lib)] private static extern Byte alcMakeContextCurrent(IntPtr context);
        [DllImport(Lib)] private static extern void alcDestroyContext(IntPtr context);
        [DllImport(Lib)] private static extern Byte alcCloseDevice(IntPtr device);
        [DllImport(Lib)] private static extern void alGenBuffers(Int32 n, out UInt32 buffers);
        [DllImport(Lib)] private static extern void alBufferData(UInt32 buffer, Int32 format, Byte[] data, Int32 size, Int32 frequency);
        [DllImport(Lib)] private static extern void alDeleteBuffers(Int32 n, ref UInt32 buffers);
        [DllImport(Lib)] private static extern void alGenSources(Int32 n, out UInt32 sources);
        [DllImport(Lib)] private static extern void alSourcei(UInt32 source, Int32 param, Int32 value);
        [DllImport(Lib)] private static extern void alSourcePlay(UInt32 source);
        [DllImport(Lib)] private static extern void alDeleteSources(Int32 n, ref UInt32 sources);

        /// <summary>
        /// Loads a sound. Only "wav" holding PCM samples of 8 or 16 bits, mono or stereo, is read.
        /// </summary>
        public Sound(Stream stream, String format)
        {
            if (format != "wav")
            {
                throw new NotSupportedException("Only wav sounds are supported, not " + format);
            }

            Int16 channels = 0;
            Int16 bits = 0;
            Int32 rate = 0;
            Byte[] samples = null;
            using (BinaryReader reader = new BinaryReader(stream))
            {
                if (ReadId(reader) != "RIFF" || reader.ReadInt32() < 4 || ReadId(reader) != "WAVE")
                {
                    throw new InvalidDataException("Not a RIFF WAVE stream");
                }

                while (samples == null)
                {
                    String id = ReadId(reader);
                    Int32 size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        if (reader.ReadInt16() != 1)
                        {
                            throw new InvalidDataException("The WAV data is not PCM");
                        }
                        channels = reader.ReadInt16();
                        rate = reader.ReadInt32();
                        reader.ReadBytes(6);
                        bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                    }
                    else if (id == "data")
                    {
                        samples = reader.ReadBytes(size);
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }

                    // Chunks are padded to an even length.
                    if (size % 2 == 1 && samples == null)
                    {
                        reader.ReadByte();
                    }
                }
            }

            if ((channels != 1 && channels != 2) || (bits != 8 && bits != 16))
            {
                throw new InvalidDataException("Unsupported WAV layout: " + channels + " channels, " + bits + " bits");
            }

            OpenDevice();
            // AL_FORMAT_MONO8, MONO16, STEREO8 and STEREO16 are 0x1100 to 0x1103.
            Int32 alFormat = 0x1100 + (channels - 1) * 2 + (bits / 16);
            alGenBuffers(1, out buffer);
            alBufferData(buffer, alFormat, samples, samples.Length, rate);
            alGenSources(1, out source);
            alSourcei(source, AlBuffer, (Int32)buffer);
        }

        /// <summary>
        /// Plays the sound from its start.
        /// </summary>
        public void Play()
        {
            alSourcePlay(source);
        }

        public void Dispose()
        {
            alDeleteSources(1, ref source);
            alDeleteBuffers(1, ref buffer);
            // The last sound freed closes the device.
            if (--open == 0)
            {
                alcMakeContextCurrent(IntPtr.Zero);
                alcDestroyContext(context);
                alcCloseDevice(device);
            }
        }

        private static String ReadId(BinaryReader reader)
        {
            Byte[] id = reader.ReadBytes(4);
            if (id.Length < 4)
            {
                throw new InvalidDataException("The WAV stream ends before its data chunk");
            }
            return Encoding.ASCII.GetString(id);
        }

        private static void OpenDevice()
        {
            if (open++ > 0)
            {
                return;
            }

            device = alcOpenDevice(null);
            if (device == IntPtr.Zero)
            {
                open = 0;
                throw new InvalidOperationException("OpenAL opened no sound device; with no sound card set ALSOFT_DRIVERS=null");
            }
            context = alcCreateContext(device, IntPtr.Zero);
            alcMakeContextCurrent(context);
        }
    }
}
