using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Welteria.Controls
{
    /// <summary>
    /// A slider for the playback speed: the track's Minimum..Maximum maps linearly onto
    /// MinimumSpeed..MaximumSpeed. Near a sticky speed (within StickyWidth track units) the speed
    /// is that speed exactly, and a slider the user lets go there snaps onto it.
    /// </summary>
    public class SpeedControl : TrackBar
    {
        /// <summary>
        /// Half the width of a sticky region, in track units (a 50th of a 0..1000 track).
        /// </summary>
        public const int StickyWidth = 20;

        private readonly List<double> stickyRegions = new List<double>();
        private double minimumSpeed = 0;
        private double maximumSpeed = 10;
        // The speed last set through Speed, exact while the slider stays where it put it.
        private double setSpeed;
        private int? setSpeedValue;

        public double MinimumSpeed
        {
            get { return minimumSpeed; }
            set { minimumSpeed = value; setSpeedValue = null; }
        }

        public double MaximumSpeed
        {
            get { return maximumSpeed; }
            set { maximumSpeed = value; setSpeedValue = null; }
        }

        public void AddStickyRegion(double speed)
        {
            stickyRegions.Add(speed);
        }

        /// <summary>
        /// Setting it moves the slider without raising Scroll.
        /// </summary>
        public double Speed
        {
            get
            {
                if (Value == setSpeedValue)
                    return setSpeed;
                return SpeedAt(Value);
            }
            set
            {
                Value = ValueAt(value);
                setSpeed = value;
                setSpeedValue = Value;
            }
        }

        /// <summary>
        /// A user move that ends in a sticky region puts the slider on the sticky speed before
        /// Scroll is raised.
        /// </summary>
        protected override void OnScroll(EventArgs e)
        {
            double speed = SpeedAt(Value);
            if (stickyRegions.Contains(speed))
            {
                Value = ValueAt(speed);
            }
            base.OnScroll(e);
        }

        private double SpeedAt(int value)
        {
            double unitsPerSpeed = (Maximum - Minimum) / (maximumSpeed - minimumSpeed);
            foreach (double sticky in stickyRegions)
            {
                if (Math.Abs(value - (Minimum + (sticky - minimumSpeed) * unitsPerSpeed)) <= StickyWidth)
                    return sticky;
            }
            return minimumSpeed + (value - Minimum) / unitsPerSpeed;
        }

        private int ValueAt(double speed)
        {
            double value = Minimum + (speed - minimumSpeed) * (Maximum - Minimum) / (maximumSpeed - minimumSpeed);
            return (int)Math.Round(Math.Max(Minimum, Math.Min(Maximum, value)));
        }
    }
}
