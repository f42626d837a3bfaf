/*
 * Shares one motion listener and one sensor listener among several users by counting them. The
 * constructor subscribes to each listener's CausedCommand event and counts the creator as the
 * first user. Each Get call adds a user, and each Stopped command removes one. While a count is
 * above zero, the matching handler cancels the command through CancelEventArgs. Dispose
 * unsubscribes both listeners, disposes them, zeroes the counts and makes later Get calls return
 * default.
 */
using System;
using System.ComponentModel;
using Peldatro.MotionDetection;

namespace Peldatro.NSeries
{
    public class JointUseAlarmListener<M, S> : IDisposable where M : AlarmListener where S : AlarmListener
    {
        private bool isDisposing;
        private int numberMotionOfConnections;
        private int numberSensorOfConnections;
        private M motionAlarmListener;
        private S sensorAlarmListener;

        public virtual bool IsDisposing => isDisposing;

        /// <summary>
        /// Example: after construction (count 1) and two GetMotionAlarmListener calls, the count is
        /// 3. The first two Stopped commands leave 2 and 1 and are cancelled, and the third leaves
        /// 0 and is let through. A non-Stopped status is also cancelled while the count is above
        /// zero.
        /// </summary>
        private void motionAlarmListener_CausedCommand(object sender, CommandStatus status, CancelEventArgs e)
        {
            if (status == CommandStatus.Stopped) numberMotionOfConnections--;
            e.Cancel = numberMotionOfConnections > 0;
        }

        private void sensorAlarmListener_CausedCommand(object sender, CommandStatus status, CancelEventArgs e)
        {
            if (status == CommandStatus.Stopped) numberSensorOfConnections--;
            e.Cancel = numberSensorOfConnections > 0;
        }

        public M GetMotionAlarmListener()
        {
            if (isDisposing) return default(M);
            numberMotionOfConnections++;
            return motionAlarmListener;
        }

        public S GetSensorAlarmListener()
        {
            if (isDisposing) return default(S);
            numberSensorOfConnections++;
            return sensorAlarmListener;
        }

        public void Dispose()
        {
            // A second call returns here because isDisposing is set only after both listeners have
            // been released.
            if (isDisposing) return;
            numberMotionOfConnections = 0;
            motionAlarmListener.CausedCommand -= motionAlarmListener_CausedCommand;
            motionAlarmListener.Dispose();
            motionAlarmListener = default(M);

            numberSensorOfConnections = 0;
            sensorAlarmListener.CausedCommand -= sensorAlarmListener_CausedCommand;
            sensorAlarmListener.Dispose();
            sensorAlarmListener = default(S);
            isDisposing = true;
        }

        public JointUseAlarmListener(M motionAlarmListener, S sensorAlarmListener)
        {
            this.motionAlarmListener = motionAlarmListener;
            this.motionAlarmListener.CausedCommand += motionAlarmListener_CausedCommand;
            numberMotionOfConnections = 1;

            this.sensorAlarmListener = sensorAlarmListener;
            this.sensorAlarmListener.CausedCommand += sensorAlarmListener_CausedCommand;
            numberSensorOfConnections = 1;
        }
    }
}
