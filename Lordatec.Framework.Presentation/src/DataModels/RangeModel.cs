namespace Lordatec.Framework.Presentation.DataModels
{
    /// <summary>
    /// Represents an abstract model for managing a range with configurable start, end, and boundaries.
    /// </summary>
    /// <remarks><c>RangeModel</c> is typically used in scenarios where a user can select or define a numerical range (for example a range slider).
    /// The model supports change notification to keep the UI and logic in sync as the range evolves.</remarks>
    public abstract class RangeModel : DataModel
    {
        /// <summary>
        /// Values are stored as given; nothing checks minimum &lt;= start &lt;= end &lt;= maximum.
        /// </summary>
        protected RangeModel(double rangeStart, double rangeEnd, double minimum, double maximum, double step,
            double? page = null, double? tick = null)
        {
            _rangeStart = rangeStart;
            _rangeEnd = rangeEnd;
            _minimum = minimum;
            _maximum = maximum;
            _step = step;
            _page = page;
            _tick = tick;
        }

        private double _rangeStart;

        public double RangeStart
        {
            get => _rangeStart;
            set
            {
                // Skips only exactly equal values, since double.Epsilon is the smallest positive
                // double; this also avoids a redundant OnRangeChanged callback.
                if (Math.Abs(value- _rangeStart) < double.Epsilon)
                    return;
                
                _rangeStart = value;
                // The derived class is told before the view, so it can react to the new range
                // first.
                OnRangeChanged(_rangeStart, _rangeEnd);

                NotifyChanges();
            }
        }

        private double _rangeEnd;

        public double RangeEnd
        {
            get => _rangeEnd;
            set
            {
                if (Math.Abs(value- _rangeEnd) < double.Epsilon)
                    return;
                
                _rangeEnd = value;
                OnRangeChanged(_rangeStart, _rangeEnd);
                
                NotifyChanges();
            }
        }


        protected abstract void OnRangeChanged(double rangeStart, double rangeEnd);

        private double _minimum;

        public virtual double Minimum
        {
            get => _minimum;
            set
            {
                _minimum = value;
                NotifyChanges();
            }
        }

        private double _maximum;

        public virtual double Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                NotifyChanges();
            }
        }

        private double _step;

        public virtual double Step
        {
            get => _step;
            set
            {
                _step = value;
                NotifyChanges();
            }
        }

        private double? _page;

        public virtual double? Page
        {
            get => _page;
            set
            {
                _page = value;
                NotifyChanges();
            }
        }

        private double? _tick;

        public virtual double? Tick
        {
            get => _tick;
            set
            {
                _tick = value;
                NotifyChanges();
            }
        }

        /// <summary>
        /// Sets the range start and end, and updates the view (including ticks etc) when necessary.
        /// </summary>
        /// <param name="rangeStart">The new range start.</param>
        /// <param name="rangeEnd">The new range end.</param>
        public virtual void SetRange(double rangeStart, double rangeEnd)
        {
            // Unlike the individual setters, this bypasses OnRangeChanged, so programmatic updates
            // do not reach the derived class as user changes.
            _rangeStart = rangeStart;
            _rangeEnd = rangeEnd;
            NotifyChanges();
        }
    }
}
