// Stand-in for the Xamarin.Essentials package (the served build throws from every device call):
// a compass that, while monitoring, reports the settable Heading at the requested speed's interval.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default,
        UI,
        Game,
        Fastest,
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }

        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth) { HeadingMagneticNorth = headingMagneticNorth; }

        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) { Reading = reading; }

        public CompassData Reading { get; }
    }

    public static class Compass
    {
        private static readonly object Gate = new object();
        private static Timer timer;

        /// <summary>Stand-in knob: the heading (degrees from magnetic north) the readings report.</summary>
        public static double Heading { get; set; }

        /// <summary>Stand-in knob: whether the device has a compass; when false, Start throws.</summary>
        public static bool IsSupported { get; set; } = true;

        public static bool IsMonitoring
        {
            get { lock (Gate) return timer != null; }
        }

        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public static void Start(SensorSpeed speed, bool applyLowPassFilter)
        {
            if (!IsSupported)
                throw new FeatureNotSupportedException("This device has no compass.");

            var interval = Interval(speed);
            lock (Gate)
            {
                if (timer != null)
                    throw new InvalidOperationException("The compass is already being monitored.");
                Timer created = null;
                created = new Timer(_ => Tick(created), null, Timeout.Infinite, Timeout.Infinite);
                timer = created;
                created.Change(interval, interval);
            }
        }

        /// <summary>Stops the readings; does nothing when not monitoring.</summary>
        public static void Stop()
        {
            lock (Gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private static void Tick(Timer source)
        {
            lock (Gate)
            {
                // A tick already queued when Stop ran (or from an earlier Start) is dropped.
                if (source == null || !ReferenceEquals(source, timer))
                    return;
            }
            ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(Heading)));
        }

        private static TimeSpan Interval(SensorSpeed speed)
        {
            switch (speed)
            {
                case SensorSpeed.UI: return TimeSpan.FromMilliseconds(60);
                case SensorSpeed.Game: return TimeSpan.FromMilliseconds(20);
                case SensorSpeed.Fastest: return TimeSpan.FromMilliseconds(5);
                default: return TimeSpan.FromMilliseconds(200);
            }
        }
    }
}
