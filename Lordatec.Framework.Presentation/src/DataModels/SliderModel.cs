namespace Lordatec.Framework.Presentation.DataModels
{
    /// <summary>
    /// Represents an abstract base model for slider controls, encapsulating value, range, step, and other configuration properties.
    /// </summary>
    /// <remarks>This class is typically used in view-model patterns where data binding to slider UI elements is required. 
    /// Derived classes should implement the <see cref="OnValueChangedByUser"/> method to handle value changes initiated by user interaction.</remarks>
    public abstract class SliderModel : DataModel
    {
        /// <summary>
        /// Value is assigned through its setter, but NotifyChanges in the base class is not
        /// triggered here.
        /// </summary>
        protected SliderModel(double value, double minimum, double maximum, ushort decimalDigits, double step,
            double? page = null, double? tick = null)
        {
            Value = value;
            _minimum = minimum;
            _maximum = maximum;
            _decimalDigits = decimalDigits;
            _step = step;
            _page = page;
            _tick = tick;
        }
        
        /// <summary>
        /// Gets the current value of the slider.
        /// </summary>
        public double Value { get; private set; }
        
        /// <summary>
        /// Gets the value to be displayed.
        /// </summary>
        public virtual double DisplayValue => Value;
        
        /// <summary>
        /// Gets the value as formatted string with decimal digits.
        /// </summary>
        public virtual string ValueAsString => DisplayValue.ToString($"F{_decimalDigits}");

        /// <summary>
        /// Range values are stored as given; Value is never clamped to Minimum and Maximum.
        /// </summary>
        private double _minimum;

        public double Minimum
        {
            get => _minimum;
            set
            {
                if (Math.Abs(_minimum - value) < double.Epsilon)
                    return;
                
                _minimum = value;
                NotifyChanges();
            }
        }

        private double _maximum;

        public double Maximum
        {
            get => _maximum;
            set
            {
                if (Math.Abs(_maximum - value) < double.Epsilon)
                    return;
                
                _maximum = value;
                NotifyChanges();
            }
        }

        private double _step;

        public double Step
        {
            get => _step;
            set
            {
                if (Math.Abs(_step - value) < double.Epsilon)
                    return;
                
                _step = value;
                NotifyChanges();
            }
        }

        private double? _page;

        public double? Page
        {
            get => _page;
            set
            {
                // A change between null and a number is always notified; only two equal numbers
                // are skipped.
                if (value.HasValue && _page.HasValue && Math.Abs(_page.Value - value.Value) < double.Epsilon)
                    return;
                
                _page = value;
                NotifyChanges();
            }
        }

        private double? _tick;

        public double? Tick
        {
            get => _tick;
            set
            {
                if (value.HasValue && _tick.HasValue && Math.Abs(_tick.Value - value.Value) < double.Epsilon)
                    return;
                
                _tick = value;
                NotifyChanges();
            }
        }

        private ushort _decimalDigits;

        public ushort DecimalDigits
        {
            get => _decimalDigits;
            set
            {
                if (value == _decimalDigits)
                    return;
                
                _decimalDigits = value;
                NotifyChanges();
            }
        }

        /// <summary>
        /// Smallest representable step for the shown precision, e.g. DecimalDigits 2 gives 0.01.
        /// </summary>
        public virtual double? Discrete => 1.0 / Math.Pow(10, DecimalDigits);
        public virtual string? Icon => null;
        public virtual string? IconTooltip => null;


        /// <summary>
        /// Occurs when the user tries to change the current value.
        /// </summary>
        /// <param name="value">The value requested by the user.</param>
        public virtual Task ChangeValue(double value)
        {
            // An exactly equal value returns early, so OnValueChangedByUser is not called for
            // repeated drags to the same position.
            if (Math.Abs(Value - value) < double.Epsilon)
                return Task.CompletedTask;

            // The value is stored and shown before the derived handler runs, so the view does not
            // wait for the returned task.
            Value = value;
            NotifyChanges();
            return OnValueChangedByUser(value);
        }

        /// <summary>
        /// Set value and update view of slider.
        /// </summary>
        /// <param name="value">New value.</param>
        public virtual void SetValue(double value)
        {
            // Programmatic update; it always notifies and never calls OnValueChangedByUser, which
            // avoids feedback loops from model to user handler.
            Value = value;
            NotifyChanges();
        }

        protected abstract Task OnValueChangedByUser(double newValue);

        /// <summary>
        /// This method is called when the user begins an interaction with the slider.
        /// In this method a suspended state may be set to be resumed within <see cref="OnInteractionCompleted"/>.
        /// </summary>
        public virtual void OnInteractionStarted()
        {
        }
        
        /// <summary>
        /// This method is called when the users completed the interaction with the slider.
        /// In this method a suspend state may be resumed.
        /// </summary>
        public virtual void OnInteractionCompleted()
        {
        }
    }
}
