/*
 * A user control that plays a looping frame animation: the constructor loads 51 bitmap frames into
 * an array and starts a dispatcher timer, and each tick shows the frame at LogoCounter and then
 * moves the counter on. The image stays hidden until Start makes it visible. Stop halts the timer,
 * rewinds to the first frame and hides the image again. Ticks, Start, Stop and SetInterval all
 * touch the same counter and timer, and DispatcherTimer raises Tick on the dispatcher thread.
 */
namespace Spinner
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public sealed partial class SpinnerControl : UserControl
    {
        /// <summary>
        /// Frames in playback order, indices 0 to 50. The bound 50 in the tick handler is tied to
        /// this length, so changing the frame count means changing both.
        /// </summary>
        private BitmapImage[] Logos = new BitmapImage[51];
        /// <summary>
        /// Index of the frame the next tick will show. The tick handler keeps it in 0..50, and Stop
        /// sets it back to 0.
        /// </summary>
        private int LogoCounter;
        private DispatcherTimer FrameUpdateTimer = new DispatcherTimer();
        /// <summary>
        /// Frame period in milliseconds. It is read through GetInterval whenever the timer interval
        /// is set.
        /// </summary>
        private int frameInterval = 60;

        public SpinnerControl()
        {
            InitializeComponent();
            // Hidden at first, so frames that advance before Start are not seen.
            FrameImage.Visibility = Visibility.Hidden;
            LogoCounter = 0;
            // Each frame comes from a pack URI to an embedded PNG. The array index, not the file
            // name, sets the playback order.
            Logos[0] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_011.png"));
            Logos[1] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_012.png"));
            Logos[2] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_013.png"));
            Logos[3] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_014.png"));
            Logos[4] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_015.png"));
            Logos[5] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_016.png"));
            Logos[6] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_017.png"));
            Logos[7] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_019.png"));
            Logos[8] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_020.png"));
            Logos[9] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_021.png"));
            Logos[10] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_022.png"));
            Logos[11] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_023.png"));
            Logos[12] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_024.png"));
            Logos[13] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_026.png"));
            Logos[14] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_027.png"));
            Logos[15] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_028.png"));
            Logos[16] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_029.png"));
            Logos[17] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_031.png"));
            Logos[18] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_032.png"));
            Logos[19] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_033.png"));
            Logos[20] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_034.png"));
            Logos[21] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_035.png"));
            Logos[22] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_036.png"));
            Logos[23] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_037.png"));
            Logos[24] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_038.png"));
            Logos[25] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_039.png"));
            Logos[26] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_040.png"));
            Logos[27] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_041.png"));
            Logos[28] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_042.png"));
            Logos[29] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_044.png"));
            Logos[30] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_045.png"));
            Logos[31] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_046.png"));
            Logos[32] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_047.png"));
            Logos[33] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_048.png"));
            Logos[34] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_049.png"));
            Logos[35] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_050.png"));
            Logos[36] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_051.png"));
            Logos[37] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_053.png"));
            Logos[38] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_054.png"));
            Logos[39] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_055.png"));
            Logos[40] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_056.png"));
            Logos[41] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_057.png"));
            Logos[42] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_058.png"));
            Logos[43] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_059.png"));
            Logos[44] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_062.png"));
            Logos[45] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_063.png"));
            Logos[46] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_064.png"));
            Logos[47] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_065.png"));
            Logos[48] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_067.png"));
            Logos[49] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_068.png"));
            Logos[50] = new BitmapImage(new Uri("pack://application:,,,/SELSALIO Easy Guide2;component/Resources/LGLogo/LG2_069.png"));

            // SetInterval later changes the interval of the running timer as well.
            FrameUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, GetInterval());
            // Setting IsEnabled to true starts the timer right away, so frames cycle invisibly
            // from construction. Start then only needs to make the image visible.
            FrameUpdateTimer.IsEnabled = true;
            // Attaching the handler after enabling still catches every tick, because the
            // dispatcher raises ticks later from its queue and not inside this constructor.
            FrameUpdateTimer.Tick += FrameUpdateTimer_Tick;
        }

        public int GetInterval()
        {
            return frameInterval;
        }

        /// <summary>
        /// Stores the new period and applies it to the timer at once, even while it is running. For
        /// example, 30 gives 51 × 30 = 1530 ms per full loop instead of 51 × 60 = 3060 ms.
        /// </summary>
        public void SetInterval(int interval)
        {
            frameInterval = interval;
            FrameUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, GetInterval());
        }

        public void Start()
        {
            FrameUpdateTimer.Start();
            FrameImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each tick shows the current frame and then advances the counter, so every one of the 51
        /// frames is shown once per loop.
        /// </summary>
        private void FrameUpdateTimer_Tick(object sender, EventArgs e)
        {
            FrameImage.Source = Logos[LogoCounter];
            // When the counter is 50 (the last frame), the counter is set back to 0 instead of to
            // 51, which would be past the end of the array. Trace: a tick with counter 49 shows
            // frame 49 and sets 50. The next tick shows frame 50 and resets to 0, and the one
            // after shows frame 0.
            if (50 <= LogoCounter)
            {
                LogoCounter = 0;
                return;
            }
            LogoCounter++;
        }

        /// <summary>
        /// Call after Start to end the animation. Calling it again is harmless, since it only stops
        /// the timer and resets the same fields.
        /// </summary>
        public void Stop()
        {
            FrameUpdateTimer.Stop();
            LogoCounter = 0;
            // The image then holds frame 0 while hidden, so a later Start shows the first frame
            // until the next tick replaces it.
            FrameImage.Source = Logos[LogoCounter];
            FrameImage.Visibility = Visibility.Hidden;
        }
    }
}
