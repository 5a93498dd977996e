/*
 * Counts whole seconds down to zero and shows them split into day, hour, minute and second labels.
 * Start begins a once-per-second tick with no initial delay. Init sets the remaining seconds, and
 * each change redraws the labels. OnCountdownEnded fires once, when a tick reaches zero.
 */
using System;
using TMPro;
using UnityEngine;

namespace SYDENOR
{
    public class UICountdown : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action OnCountdownEnded = () => { };

        private int _remainingTime;

        public int RemainingTime
        {
            get => _remainingTime;
            private set
            {
                _remainingTime = value;
                Display();
            }
        }

        [SerializeField] private TMP_Text _days;
        [SerializeField] private TMP_Text _hours;
        [SerializeField] private TMP_Text _minutes;
        [SerializeField] private TMP_Text _seconds;

        public void Start()
        {
            InvokeRepeating(nameof(UpdateTime), 0, 1);
        }

        public void Init(double remainingTime)
        {
            // Fractional seconds are rounded with Math.Round to a whole second.
            RemainingTime = (int)Math.Round(remainingTime);
        }

        private void UpdateTime()
        {
            if (RemainingTime > 0)
            {
                RemainingTime--;
                if (RemainingTime == 0)
                {
                    OnCountdownEnded();
                }
            }
        }

        private void Display()
        {
            var remainingTime = TimeSpan.FromSeconds(RemainingTime);
            var d = remainingTime.Days;
            var h = remainingTime.Hours;
            var m = remainingTime.Minutes;
            var s = remainingTime.Seconds;

            // A missing label folds its amount into the next smaller unit: 90061 s with no days
            // label shows hours 25, minutes 01 and seconds 01.
            if (_days)
            {
                _days.text = d.ToString("00");
            }
            else
            {
                h += d * 24;
            }

            if (_hours)
            {
                _hours.text = h.ToString("00");
            }
            else
            {
                m += h * 60;
            }

            if (_minutes)
            {
                _minutes.text = m.ToString("00");
            }
            else
            {
                s += m * 60;
            }

            if (_seconds)
            {
                _seconds.text = s.ToString("00");
            }
        }
    }
}
