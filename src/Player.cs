/*
 * Plays one audio file through FMODNet from a borderless, nearly transparent, hidden form, and
 * closes the form when playback ends. The constructor sets up the device and a 500 ms poll timer.
 * The Load handler later creates and starts the sound. The end is caught two ways: a callback set
 * at the sound's length, and the timer seeing the channel position back at 0. OnClosing unhooks
 * the timer, stops the sound and disposes the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FMODNet;
using System.IO;

namespace ExternalMotionPlayer
{
    public class Player : Form
    {
        private SoundInfo soundInfo = null;

        private FMODNet.SoundDevice device = new FMODNet.SoundDevice();

        private FMODNet.Sound _currentSound;

        Timer pollTimer;

        EventHandler pollTimerTick;

        /// <summary>
        /// Starts true so the end check made just after Play does not count the starting position
        /// of 0 as the end.
        /// </summary>
        bool First = true;

        private IContainer components = null;

        public Player(string filename)
        {
            InitializeComponent();
            PlayForm(filename);
        }

        private void PlayForm(string filename)
        {
            soundInfo = new SoundInfo(filename);

            device.Initialize(new SoundDeviceConfiguration
            {
                DebugMode = true,
                MaximumAllowedSounds = 8,
                StreamBufferSize = 65536
            });

            // The timer runs before any sound exists; CheckCurrentSound returns at once until Load
            // has set _currentSound.
            pollTimer = new Timer() { Interval = 500, Enabled = true };
            pollTimerTick = (s, e) => { CheckCurrentSound(); };
            pollTimer.Tick += pollTimerTick;
        }

        private void PlayNextSound()
        {
            if (soundInfo == null)
                return;

            var snd = device.CreateSound(soundInfo.Filename);
            _currentSound = snd;
            snd.Name = Path.GetFileName(soundInfo.Filename);
            snd.Play();
            // With First still true, this call only clears the flag.
            CloseIfSoundEnded(snd);
            // Registers a second end signal at offset snd.Length, which also closes the form.
            snd.AddCallback((uint)snd.Length, (s, t) => CloseForm());
        }

        private void CheckCurrentSound()
        {
            var snd = _currentSound;
            if (snd == null || snd.Channel == null)
                return;
            CloseIfSoundEnded(snd);
        }

        private void CloseIfSoundEnded(FMODNet.Sound snd)
        {
            if (snd == null || snd.Channel == null)
                return;

            // After the first call, a position of 0 is read as playback having finished or
            // wrapped.
            if (!First)
            {
                if (snd.Channel.Position == 0)
                    CloseForm();
            }
            First = false;

        }

        /// <summary>
        /// Clearing _currentSound here means OnClosing's own stop is skipped for a sound already
        /// stopped.
        /// </summary>
        public void CloseForm()
        {
            if (_currentSound != null)
            {
                _currentSound.Stop();
                _currentSound = null;
            }
            this.Close();
        }

        private void Player_Load(object sender, EventArgs e)
        {
            this.Hide();

            Application.DoEvents();
            System.Threading.Thread.Sleep(100);

            PlayNextSound();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The timer is unhooked first so no tick reaches the sound or device during teardown;
            // errors from device disposal are swallowed.
            pollTimer.Tick -= pollTimerTick;
            pollTimer.Stop();
            pollTimer.Dispose();
            base.OnClosing(e);
            if (_currentSound != null)
            {
                _currentSound.Stop();
                _currentSound = null;
            }
            try
            {
                device.Dispose();

            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(20, 20);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Location = new Point(10, 10);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Player";
            this.Opacity = 0.1;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Player";
            this.Load += new EventHandler(this.Player_Load);
            this.ResumeLayout(false);
        }

    }

    class SoundInfo
    {
        public string Description { get; private set; }
        public int Length { get; private set; }
        public string Filename { get; private set; }

        public SoundInfo(string filename)
        {
            this.Filename = filename;
            // Description holds only the file name, without its directory.
            this.Description = Path.GetFileName(filename);
        }
    }
}
