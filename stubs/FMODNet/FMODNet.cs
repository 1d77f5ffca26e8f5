// Stand-in for the .NET wrapper of the FMOD sound engine, which drives a sound card: no audio
// leaves the machine. A sound "plays" for the length of its WAV file on a clock, and its
// callbacks fire on that clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;

namespace FMODNet
{
    public class SoundDeviceConfiguration
    {
        public bool DebugMode { get; set; }
        public int MaximumAllowedSounds { get; set; }
        public int StreamBufferSize { get; set; }
    }

    public class SoundDevice : IDisposable
    {
        private readonly List<Sound> sounds = new List<Sound>();

        internal SoundDeviceConfiguration Configuration { get; private set; } = new SoundDeviceConfiguration();

        public void Initialize(SoundDeviceConfiguration configuration)
        {
            Configuration = configuration;
        }

        public Sound CreateSound(string filename)
        {
            var sound = new Sound(this, filename);
            sounds.Add(sound);
            return sound;
        }

        public void Dispose()
        {
            foreach (var sound in sounds)
                sound.Stop();
        }
    }

    public class Sound
    {
        private readonly SoundDevice device;
        private readonly List<Tuple<uint, Action<Sound, uint>>> callbacks = new List<Tuple<uint, Action<Sound, uint>>>();
        private readonly Stopwatch clock = new Stopwatch();
        private SynchronizationContext context;
        private bool playing;
        private int plays;

        internal Sound(SoundDevice device, string filename)
        {
            this.device = device;
            Name = filename;
            using (var reader = new WaveFileReader(filename))
                Length = (int)reader.TotalTime.TotalMilliseconds;
        }

        public string Name { get; set; }

        public int Length { get; private set; }

        public Channel Channel { get; private set; }

        internal uint Position
        {
            get { return playing && clock.ElapsedMilliseconds < Length ? (uint)clock.ElapsedMilliseconds : 0; }
        }

        public void Play()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            plays++;
            playing = true;
            clock.Restart();
            Channel = new Channel(this);
            Log("play");
            foreach (var callback in callbacks)
                Schedule(callback.Item1, callback.Item2);
        }

        public void Stop()
        {
            if (!playing)
                return;
            playing = false;
            plays++;
            Log("stop");
        }

        public void AddCallback(uint position, Action<Sound, uint> callback)
        {
            callbacks.Add(Tuple.Create(position, callback));
            if (playing)
                Schedule(position, callback);
        }

        private void Schedule(uint position, Action<Sound, uint> callback)
        {
            int play = plays;
            var delay = Math.Max(0, position - clock.ElapsedMilliseconds);
            Task.Delay(TimeSpan.FromMilliseconds(delay)).ContinueWith(_ => context.Post(state =>
            {
                if (play == plays)
                    callback(this, position);
            }, null));
        }

        private void Log(string what)
        {
            if (device.Configuration.DebugMode)
                Console.Error.WriteLine("FMODNet: {0} {1} ({2} ms)", what, Name, Length);
        }
    }

    public class Channel
    {
        private readonly Sound sound;

        internal Channel(Sound sound)
        {
            this.sound = sound;
        }

        public uint Position
        {
            get { return sound.Position; }
        }
    }
}
