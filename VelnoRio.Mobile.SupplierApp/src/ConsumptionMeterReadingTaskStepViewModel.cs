/*
 * Lets the user type a meter reading and stores it as a TaskConsumptionMeterReading record. Text
 * set through Reading is parsed in the current culture by ValidateAndSetReadingValue, which sets
 * Done and the parsed decimal. InputCompleted rewrites the text from the parsed value and then
 * calls SaveMeterReading. The first save inserts a new record and later saves update that same
 * record. A one-slot semaphore makes saves run one at a time, so two quick completions cannot both
 * insert.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;
using TaskStatus = VelnoRio.Mobile.SupplierApp.TaskStatus;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ConsumptionMeterReadingTaskStepViewModel : TaskStepViewModel
    {
        private CultureInfo _cultureInfo;

        private DataAccessManager _dataAccessManager;

        /// <summary>
        /// Initial count 1 admits one save at a time. This covers the null check and the insert
        /// together, so a second concurrent save sees the record created by the first.
        /// </summary>
        private SemaphoreSlim _taskConsumptionMeterReadingSemaphore = new SemaphoreSlim(1);

        private decimal? _readingValue;

        private bool _done;

        private Consumption _consumption;

        private ConsumptionPeriod _consumptionPeriod;

        private TaskConsumptionMeterReading _taskConsumptionMeterReading;

        private ICommand _inputCompleted;

        private string _reading;

        private TaskDetailsViewModel _task;

        public ConsumptionMeterReadingTaskStepViewModel(
            TaskDetailsViewModel task,
            Consumption consumption,
            ConsumptionPeriod consumptionPeriod,
            TaskConsumptionMeterReading taskConsumptionMeterReading,
            ICultureProvider cultureProvider,
            DataAccessManager dataAccessManager)
        {
            this._consumption = consumption;
            this._consumptionPeriod = consumptionPeriod;
            this._cultureInfo = cultureProvider.GetCurrentCultureInfo();
            this._dataAccessManager = dataAccessManager;
            // With no existing record the value stays null, so the text below is null and
            // validation leaves Done false.
            this._readingValue = taskConsumptionMeterReading?.Reading;
            this._task = task;
            this.TaskConsumptionMeterReading = taskConsumptionMeterReading;
            // Formatting keeps every stored decimal, so a stored 12.345 shows as "12.345".
            this._reading = this._readingValue.HasValue
                ? string.Format(this._cultureInfo, "{0}", this._readingValue)
                : null;
            // Runs after the text is set, so a stored reading marks the step Done at once.
            this.ValidateAndSetReadingValue();
        }

        private async System.Threading.Tasks.Task SaveMeterReading()
        {
            // The save is skipped only when the text failed to parse while an earlier value is
            // kept. A blank entry (no value) is saved as a null reading.
            if (this.Done || !this._readingValue.HasValue)
            {
                await this._taskConsumptionMeterReadingSemaphore.WaitAsync();

                try
                {
                    // The first save builds the record from the consumption and task ids and
                    // inserts it. Later saves change only Reading on that same instance.
                    if (this.TaskConsumptionMeterReading == null)
                    {
                        this.TaskConsumptionMeterReading = new TaskConsumptionMeterReading()
                        {
                            ConsumptionLocalId = this._consumption.LocalId,
                            Reading = this._readingValue,
                            TaskLocalId = this._task.LocalId,
                            ConsumptionId = this._consumption.Id
                        };
                        await this._dataAccessManager.InsertObjectAsync(this.TaskConsumptionMeterReading, CancellationToken.None);
                    }
                    else
                    {
                        this.TaskConsumptionMeterReading.Reading = this._readingValue;
                        await this._dataAccessManager.UpdateObjectAsync(this.TaskConsumptionMeterReading, CancellationToken.None);
                    }
                }
                finally
                {
                    // Released in finally so that a failing insert or update does not block every
                    // later save.
                    this._taskConsumptionMeterReadingSemaphore.Release();
                }
            }
        }

        private void ValidateAndSetReadingValue()
        {
            decimal numberValue;
            // NumberStyles.Float allows surrounding white space, a leading sign, a decimal point
            // and an exponent, but no group separators. In a culture that uses a comma as decimal
            // separator, "1,5" parses to 1.5 but "1.000,5" fails.
            this.Done = decimal.TryParse(this._reading, NumberStyles.Float, this._cultureInfo, out numberValue);

            if (this.Done)
            {
                this._readingValue = numberValue;
            }
            else if (string.IsNullOrWhiteSpace(this._reading))
            {
                // Text that fails to parse and is not blank keeps the last good value. Only blank
                // text clears it.
                this._readingValue = null;
            }
        }

        public override bool Done
        {
            get
            {
                return this._done;
            }
            set
            {
                if (value != this._done)
                {
                    this._done = value;
                    this.RaisePropertyChanged(nameof(this.Done));
                }
            }
        }
        public Consumption Consumption => this._consumption;

        public ConsumptionPeriod ConsumptionPeriod => this._consumptionPeriod;

        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand InputCompleted => this._inputCompleted ?? (this._inputCompleted = new Command(async () =>
        {
            // Rewrites the field from the parsed value first, which normalises the text and keeps
            // every entered decimal.
            this.Reading = string.Format(this._cultureInfo, "{0}", this._readingValue);
            // Example: with an earlier value 5 and typed text "abc", the rewrite above sets
            // Reading to "5", which parses and sets Done again, so 5 is saved. With no value, null
            // formats as "", which clears Done, and a null reading is saved.
            await this.SaveMeterReading();
        }));

        /// <summary>
        /// Example: a consumption named "Water" with unit "m³" gives "Water (m³)".
        /// </summary>
        public override string Name => $"{this._consumption.Name} ({this._consumption.UnitAbbreviation})";

        public string Description => this._consumptionPeriod.GetDescription();

        public string Reading
        {
            get
            {
                return this._reading;
            }
            set
            {
                if (this._reading != value)
                {
                    this._reading = value;
                    // Validation runs before the Reading notification, so any Done change is
                    // raised first.
                    this.ValidateAndSetReadingValue();
                    this.RaisePropertyChanged(nameof(this.Reading));
                }
            }
        }

        /// <summary>
        /// Set in the constructor and again when the first save inserts a new record.
        /// </summary>
        public TaskConsumptionMeterReading TaskConsumptionMeterReading { get; private set; }

        public TaskDetailsViewModel Task
        {
            get
            {
                return this._task;
            }
            set
            {
                if (value != this._task)
                {
                    this._task = value;
                    this.RaisePropertyChanged(nameof(this.Task));
                }
            }
        }
    }
}
