using System;
using System.Threading;
using Brimeto.Ssi.Driver.MockBase.Features;
using Brimeto.Ssi.Interfaces.Measurement;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase
{
    public abstract partial class MockSimulatorBase : IDisposable
    {
        /// <summary>
        /// Random.Shared is the process-wide instance; every jitter draw in this class goes through
        /// Rnd, which returns it.
        /// </summary>
        private readonly Random random = Random.Shared;

        /// <summary>
        /// Set when IsBusy becomes false and reset when it becomes true; WaitOnNoLongerBusy and
        /// Dispose block on it.
        /// </summary>
        private readonly ManualResetEvent noLongerBusy = new ManualResetEvent(false);
        private readonly double targetDistance;
        /// <summary>
        /// Set by the timer thread once its loop sees isDisposed, which lets Dispose return only
        /// after the loop has stopped.
        /// </summary>
        private readonly ManualResetEvent waitForFinalizationEnd = new ManualResetEvent(false);
        /// <summary>
        /// The timer thread reads this before every sleep, so a new value from SetInstrumentTimer
        /// applies from the next cycle on.
        /// </summary>
        private int InstrumentTimerInterval = 500;
        private double horizontalAngleAdjustment;

        private bool isBusy;
        private bool isDisposed;

        private double joystickHorizontalSpeed;
        private double joystickVerticalSpeed;
        private SphericalAngles mainAngles;
        private event EventHandler eInstrumentTimerTicks;
        public event EventHandler InstrumentTimerTicks
        {
            add
            {
                eInstrumentTimerTicks += value;
            }
            remove
            {
                eInstrumentTimerTicks -= value;
            }
        }
        public static void WaitTimeOut(int milliseconds) 
        {
            Thread.Sleep(milliseconds);
        }
        private bool InstrumentTimerSuspended;

        /// <summary>
        /// Angles are kept in radians: the start is horizontal 0 and vertical 90 degrees, each
        /// offset by up to ±2.5 degrees, and the distance is 10 ± 2.5. The timer thread starts here
        /// and runs until Dispose.
        /// </summary>
        protected MockSimulatorBase()
        {
            /* Initialize instrument position to face 0 +/- 2.5 degrees */
            mainAngles = new SphericalAngles((0 + (Rnd.NextDouble() - 0.5) * 5) / 180 * Math.PI,
                (90 + (Rnd.NextDouble() - 0.5) * 5) / 180 * Math.PI);
            targetDistance = 10 + (Rnd.NextDouble() - 0.5) * 5;
            new Thread(TimerRoutine).Start();
        }

        /// <summary>
        /// While suspended the loop keeps sleeping and only skips the tick, so resuming takes
        /// effect within one interval.
        /// </summary>
        private void TimerRoutine()
        {
            while (!isDisposed)
            {
                WaitTimeOut(InstrumentTimerInterval);
                if (!InstrumentTimerSuspended)
                    OnInstrumentTimerTicks();
            }

            waitForFinalizationEnd.Set();
        }


        private event EventHandler<TiltChangedEventArgs> eTiltChanged;
        public event EventHandler<TiltChangedEventArgs> TiltChanged
        {
            add
            {
                eTiltChanged += value;
            }
            remove
            {
                eTiltChanged -= value;
            }
        }
        

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Signals every waiter in WaitOnNoLongerBusy and Dispose, even when the instrument
                // was not busy before; becoming busy clears the signal of an earlier busy period.
                if (value == false)
                    noLongerBusy.Set();
                else
                    noLongerBusy.Reset();
                isBusy = value;
            }
        }

        public SphericalAngles IdleAngles
        {
            get { return mainAngles; }
            protected set { mainAngles = value; }
        }

        protected Random Rnd
        {
            get { return random; }
        }

        /// <summary>
        /// Returns at once if not busy; otherwise blocks until IsBusy is set false, and throws
        /// after 20 s.
        /// </summary>
        public void WaitOnNoLongerBusy()
        {
            if (!IsBusy)
                return;

            // The event was reset when IsBusy became true, so only an IsBusy = false set since
            // then releases the wait; the timeout is 20 s.
            if (!noLongerBusy.WaitOne(20000))
                throw new InvalidOperationException("Mock simulator base is still blocked waiting to be released.");
        }

        protected void SuspendInstrumentTimer()
        {
            InstrumentTimerSuspended = true;
        }

        protected void ResumeInstrumentTimer()
        {
            InstrumentTimerSuspended = false;
        }

        /// <summary>
        /// Each 200 ms step moves an axis by a fifth of its remaining difference, so that
        /// difference shrinks to about 4/5 per step. For example, 1.0 rad takes 11 steps (0.8^11 ≈
        /// 0.086) to fall within the 0.1 rad tolerance, after which the angles snap exactly to the
        /// target. Callers of WaitOnNoLongerBusy block for the whole turn.
        /// </summary>
        public void TurnTo(SphericalAngles targetedAngles)
        {
            IsBusy = true;
            while (Math.Abs(mainAngles.HorizontalAngle - targetedAngles.HorizontalAngle) > 0.1 ||
                   Math.Abs(mainAngles.VerticalAngle - targetedAngles.VerticalAngle) > 0.1)
            {
                double turningSpeedHorizontal;
                if (Math.Abs(mainAngles.HorizontalAngle - targetedAngles.HorizontalAngle) > 0.1)
                    turningSpeedHorizontal = Math.Abs(mainAngles.HorizontalAngle - targetedAngles.HorizontalAngle) / 5.0;
                else
                    turningSpeedHorizontal = 0;
                double turningSpeedVertical;
                if (Math.Abs(mainAngles.VerticalAngle - targetedAngles.VerticalAngle) > 0.1)
                    turningSpeedVertical = Math.Abs(mainAngles.VerticalAngle - targetedAngles.VerticalAngle) / 5.0;
                else
                    turningSpeedVertical = 0;
                /* getting MockSimulatorBase a little bit more randomized */
                var angleAdjustment = GetRandomizedIdleAngles();
                // The vertical difference is recomputed after the horizontal step, and the vertical
                // step starts from the angles that step left.
                var hdiff = mainAngles.HorizontalAngle - targetedAngles.HorizontalAngle;
                if (Math.Abs(hdiff) > 0.1)
                    mainAngles = SphericalAngles.Add(angleAdjustment, -turningSpeedHorizontal * Math.Sign(hdiff), 0);
                var vdiff = mainAngles.VerticalAngle - targetedAngles.VerticalAngle;
                if (Math.Abs(vdiff) > 0.1)
                    mainAngles = SphericalAngles.Add(mainAngles, 0, -turningSpeedVertical * Math.Sign(vdiff));
                WaitTimeOut(200);
            }
            mainAngles = targetedAngles;
            IsBusy = false;
        }

        /// <summary>
        /// Integer division of the vertical angle by π picks the face. For example, π/2 gives 0
        /// (face 1) and 3π/2 gives 1 (not face 1).
        /// </summary>
        public bool IsInstrumentOnFace1()
        {
            return (int) (mainAngles.VerticalAngle/Math.PI)%2 == 0;
        }

        public void SetInstrumentTimer(int ms) 
        {
            InstrumentTimerInterval = ms;
        }

        /// <summary>
        /// The speeds take effect only after a 500 ms delay. From then on, OnInstrumentTimerTicks
        /// adds them to the angles once per tick, so they are radians per tick rather than per
        /// second.
        /// </summary>
        public virtual void StartJoystick(double horizontalSpeed, double verticalSpeed)
        {
            WaitTimeOut(500);
            joystickHorizontalSpeed = horizontalSpeed;
            joystickVerticalSpeed = verticalSpeed;
        }

        /// <summary>
        /// Marks the instrument busy for the 500 ms stop delay, so WaitOnNoLongerBusy callers wait
        /// until the speeds are zero.
        /// </summary>
        public void StopJoystick()
        {
            IsBusy = true;
            WaitTimeOut(500);
            joystickHorizontalSpeed = joystickVerticalSpeed = 0;
            IsBusy = false;
        }

        public void SetHorizontalAngleAdjustment(double value)
        {
            horizontalAngleAdjustment = value;
        }

        public double GetHorizontalAngleAdjustment()
        {
            return horizontalAngleAdjustment;
        }

        public virtual void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds up to ±0.00005 degrees, converted to radians, to each current angle.
        /// </summary>
        protected SphericalAngles GetRandomizedIdleAngles()
        {
            return new SphericalAngles(IdleAngles.HorizontalAngle + (Rnd.NextDouble() - 0.5)*0.0001/180*Math.PI,
                IdleAngles.VerticalAngle + (Rnd.NextDouble() - 0.5)*0.0001/180*Math.PI);
        }

        /// <summary>
        /// Adds up to ±0.0005 to the fixed distance chosen in the constructor.
        /// </summary>
        protected double GetRandomizedDistance()
        {
            return targetDistance + (Rnd.NextDouble() - 0.5)*0.001;
        }

        /// <summary>
        /// Waits up to 20 s for a busy operation to end and throws if it does not. It then sets
        /// isDisposed and blocks until the timer thread leaves its loop, which can take up to one
        /// timer interval.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                if (IsBusy && !noLongerBusy.WaitOne(20000))
                    throw new InvalidOperationException("MockSimulatorBase is still blocked waiting to be released.");

                waitForFinalizationEnd.Reset();
                isDisposed = true;
                waitForFinalizationEnd.WaitOne();
            }
        }

        /// <summary>
        /// Subscribers run before the angles change, so they see the state from before this tick.
        /// TiltChanged follows with a value from GetTilt taken after the update.
        /// </summary>
        protected virtual void OnInstrumentTimerTicks()
        {
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from leaving a null handler.
            var temp = eInstrumentTimerTicks;
            if (null != temp)
                temp(this, EventArgs.Empty);

            mainAngles = SphericalAngles.Add(GetRandomizedIdleAngles(), joystickHorizontalSpeed, joystickVerticalSpeed);

            if(eTiltChanged != null)
            {
                eTiltChanged(this, new TiltChangedEventArgs(GetTilt()));
            }
        }
    }
}
