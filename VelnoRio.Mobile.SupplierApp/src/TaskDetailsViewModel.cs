/*
 * View model for one task's detail screen. It wraps a Task record and exposes its fields, plus
 * text built from resource format strings. Property notes, task steps and event notes are loaded
 * on request through the data access and helper objects. The Accept, Start, Complete and Reject
 * commands send the task through ServiceAgent. After a successful call, HandleServiceResult
 * re-raises the status properties, re-evaluates every command's enabled state, and starts or stops
 * the background loop that refreshes the elapsed-time text of an in-progress task. Each step view
 * model is subscribed to, so a change in its Done flag re-evaluates whether Complete is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
	public class TaskDetailsViewModel : BaseViewModel
	{
		/// <summary>
		/// Creates a new TaskDetailsViewModel instance.
		/// </summary>
		/// <param name="task">Details about the task to be shown and managed.</param>
		public TaskDetailsViewModel(
			Task task,
			PropertyViewModel propertyViewModel,
			ICultureProvider cultureProvider,
			DataAccessManager dataAccessManager,
			DialogService dialogService,
			LanguageHelper languageHelper,
			ServiceAgent serviceAgent)
		{
			this.Property = propertyViewModel;
			_task = task;
			_cultureProvider = cultureProvider;
			_dataAccessManager = dataAccessManager;
			_dialogService = dialogService;
			_languageHelper = languageHelper;
			_serviceAgent = serviceAgent;

			// Any listener that reads HasPictures in response runs its getter, and the first read
			// starts the asynchronous image lookup.
			this.RaisePropertyChanged("HasPictures");
		}
		
		/// <summary>
		/// Handles status updates of task. If task has the status InProgress, status updates are
		/// enabled and no currently a task to update is running, task starts that handles status update.
		/// If status updates are not enabled, or task doesn't have the status InProgress while
		/// there is currently a task, current task is stopped.
		/// See also: <see cref="StartTaskStatusUpdates()"/> and <see cref="StopTaskStatusUpdates()"/>
		/// </summary>
		private void HandleTaskStatusUpdates()
		{
			// A loop is started only when updates are enabled, the task is in progress and no loop
			// is running; _taskStatusUpdatesTask doubles as the "loop running" marker.
			if (_taskStatusUpdatesEnabled
				&& _task.TaskStatus == TaskStatus.InProgress
				&& _taskStatusUpdatesTask == null)
			{
				// Each loop gets its own token source, so cancelling one loop never affects a loop
				// started later.
				_taskStatusUpdatesCancellationSource = new CancellationTokenSource();
				var cancellationToken = _taskStatusUpdatesCancellationSource.Token;
				_taskStatusUpdatesTask = System.Threading.Tasks.Task.Run(async () =>
				{
					// Every 10 seconds the elapsed-time text is re-raised, so a bound label
					// advances while the task is in progress.
					while (!cancellationToken.IsCancellationRequested)
					{
						await System.Threading.Tasks.Task.Delay(10000, cancellationToken).ContinueWith(t => { }); // In a case of cancellation task does throw an exception. To handle that it just ignore it.
						this.RaisePropertyChanged("TaskStatusLongText");
					}
				});
			}
			else if (!_taskStatusUpdatesEnabled ||
				_task.TaskStatus != TaskStatus.InProgress &&
				_taskStatusUpdatesTask != null)
			{
				if (_taskStatusUpdatesCancellationSource != null)
					_taskStatusUpdatesCancellationSource.Cancel();
				// Clearing the marker lets a later call start a fresh loop once the conditions
				// hold again.
				_taskStatusUpdatesTask = null;
			}
		}
		
		/// <summary>
		/// Load all property notes for the property related to the task and
		/// merge and show all those notes given that they are within the starting
		/// and ending periods for the task.
		/// The notes source language and content will be chosen based on the
		/// language preferences of the user.
		/// </summary>
		public async System.Threading.Tasks.Task LoadPropertyNotesAsync()
		{
			var preferredLanguageGuids = _languageHelper.GetPreferredLanguageGuids().ToList();
			// Only notes in effect on the assigned date are kept: starting on or before it and
			// either open-ended or ending on or after it.
			var notes = await _dataAccessManager.SelectAsync<PropertyNote>(
				CancellationToken.None,
				pn => pn.PropertyId == this.Property.Id
				&& pn.From <= this._task.AssignedDate
				&& (pn.To == null || pn.To >= this._task.AssignedDate));
			var fullNotes = "";
			foreach (var propertyNote in notes)
			{
				if (propertyNote == null)
				{
					continue;
				}
				// Contents are queried note by note, so the database is hit once per note.
				var languageContents = await _dataAccessManager.SelectAsync<LanguageContent>(
					CancellationToken.None,
					lc => lc.PropertyNoteId == propertyNote.Id);
				// Contents are ordered by the position of their language in the user's
				// preferences, and the first non-blank one wins. A language not in the list sorts
				// after every preferred language.
				var content = languageContents?.OrderBy(lc => !preferredLanguageGuids.Contains(lc.LanguageId))
					.ThenBy(lc => preferredLanguageGuids.IndexOf(lc.LanguageId))
					.FirstOrDefault(lc => !string.IsNullOrWhiteSpace(lc.Content));

				if (content != null)
				{
					fullNotes += content.Content.TrimEnd() + Environment.NewLine;
				}
			}
			// Each chosen text is trimmed at the end and followed by a newline. If nothing was
			// found, null is stored rather than an empty string, so the UI can tell "no notes"
			// from empty text.
			this.PropertyNotes =
				string.IsNullOrWhiteSpace(fullNotes)
				? null
				: fullNotes.TrimEnd();
		}

		/// <summary>
		/// Load the steps of the task. When meter reading is selected for the task,
		/// the consumptions of the property that have a current consumption period
		/// are shown first under a header, followed by the task's own steps.
		/// </summary>
		public async System.Threading.Tasks.Task LoadTaskStepsAsync()
		{
			// Consumptions are queried only when meter reading is selected; otherwise an already
			// finished empty result lets the same WhenAll path run.
			System.Threading.Tasks.Task<IEnumerable<Consumption>> consumptionsTask = _task.IsReadMetersSelected
				? _dataAccessManager.SelectConsumptionsAsync(CancellationToken.None, c => c.PropertyId == this.Property.Id)
				: System.Threading.Tasks.Task.FromResult<IEnumerable<Consumption>>(Enumerable.Empty<Consumption>());
			// A period is current when it starts on or before this date and either has no end or
			// ends strictly after it. A missing consumption date becomes DateTime.MinValue.
			var consumptionDate = _task.ConsumptionDate ?? DateTime.MinValue;
			var consumptionPeriodsTask = _dataAccessManager.SelectAsync<ConsumptionPeriod>(
				CancellationToken.None,
				cp => cp.PropertyId == this.Property.Id
				&& cp.StartDate <= consumptionDate
				&& (cp.EndDate == null || cp.EndDate > consumptionDate));
			var taskConsumptionMeterReadingsTask = _dataAccessManager.SelectAsync<TaskConsumptionMeterReading>(
				CancellationToken.None,
				tcmr => tcmr.TaskLocalId == this._task.LocalId);
			var taskStepsTask = _dataAccessManager.SelectTaskStepsAsync(
				CancellationToken.None,
				ts => ts.TaskLocalId == this._task.LocalId);

			// The four queries run concurrently, and the code below reads .Result only after all
			// of them have finished.
			await System.Threading.Tasks.Task.WhenAll(consumptionsTask, consumptionPeriodsTask, taskConsumptionMeterReadingsTask, taskStepsTask);

			// A consumption is listed only if at least one current period refers to it, so
			// consumptions without a period on the consumption date are dropped.
			var consumptions = consumptionsTask?.Result?.Where(c =>
				(consumptionPeriodsTask?.Result ?? new List<ConsumptionPeriod>()).Any(cp => cp?.ConsumptionId == c?.Id));

			// The header row is added only when at least one consumption remains, so no empty
			// header appears.
			IEnumerable<TaskStepViewModel> consumptionSteps = consumptions != null && consumptions.Any()
				? new TaskStepViewModel[] { new HeaderTaskStepViewModel(Resources.TaskDetailsConsumptionsHeader) }
					.Union<TaskStepViewModel>(consumptions.Select(c =>
					{
						// Each consumption step gets the first matching current period and any
						// existing meter reading stored for this task, matched by the
						// consumption's local id.
						var consumptionPeriod = (consumptionPeriodsTask?.Result ?? new List<ConsumptionPeriod>())
							.FirstOrDefault(cp => cp?.ConsumptionId == c?.Id);
						var reading = taskConsumptionMeterReadingsTask?.Result?
							.FirstOrDefault(r => r.ConsumptionLocalId == c.LocalId);
						var stepViewModel = new ConsumptionMeterReadingTaskStepViewModel(this, c, consumptionPeriod, reading, _cultureProvider, _dataAccessManager);
						stepViewModel.PropertyChanged += TaskStepViewModelPropertyChanged;
						return stepViewModel;
					}))
				: Enumerable.Empty<TaskStepViewModel>();

			// These Select projections are lazy: the view models are built and subscribed only
			// when ToList runs on the last line. That single materialization keeps one set of
			// instances.
			IEnumerable<TaskStepViewModel> taskSteps = taskStepsTask?.Result == null
				? Enumerable.Empty<TaskStepViewModel>()
				: taskStepsTask.Result.Select(ts =>
				{
					TaskStepViewModel stepViewModel;
					// Step type id 1 becomes a checkbox step; any other id is shown as a header
					// with the step's name.
					if (ts.TaskStepTypeId == 1)
					{
						stepViewModel = new CheckboxTaskStepViewModel(this, ts, _dataAccessManager);
					}
					else
					{
						stepViewModel = new HeaderTaskStepViewModel(ts.Name);
					}
					stepViewModel.PropertyChanged += TaskStepViewModelPropertyChanged;
					return stepViewModel;
				});

			// Consumption steps come first, then the task's own steps; Union also drops any item
			// equal to one already taken.
			this.TaskSteps = new ObservableCollection<TaskStepViewModel>(consumptionSteps.Union(taskSteps).ToList());
		}

		public ObservableCollection<EventNote> EventNotes
		{
			get
			{
				return eventNotes;
			}
			set
			{
				if (eventNotes != value)
				{
					eventNotes = value;
					RaisePropertyChanged("EventNotes");
				}
			}
		}
		
		/// <summary>
		/// Fetch a list of <see cref="EventNote"/>s relateed to this task.
		/// </summary>
		/// <returns>A list of <see cref="EventNote"/>s</returns>
		public async System.Threading.Tasks.Task LoadEventNotesAsync(EventNoteDataHelper eventNoteDataHelper)
		{
			// The helper receives the whole task and returns the notes; they are wrapped in a new
			// collection, so the setter's reference check always raises the change.
			var eventNotes = await eventNoteDataHelper.GetEventNotes(this._task);
			this.EventNotes = new ObservableCollection<EventNote>(eventNotes);
		}
		
		/// <summary>
		/// Single code for all invalidation of Task state and commands,
		/// which are neccessary as resulting of local state updates.
		/// </summary>
		private void InvalidateStatePropertiesAndCommands()
		{
			// These three texts all derive from the task status, so they are raised together after
			// any status change.
			RaisePropertyChanged(nameof(this.TaskStatus));
			RaisePropertyChanged(nameof(this.TaskStatusLongText));
			RaisePropertyChanged(nameof(this.TaskStatusShortText));

			// The commands are created lazily, so a command not yet requested is null and is
			// skipped.
			_accept?.ChangeCanExecute();
			_complete?.ChangeCanExecute();
			_reject?.ChangeCanExecute();
			_start?.ChangeCanExecute();
		}
		
		private async System.Threading.Tasks.Task HandleServiceResult(bool success)
		{
			// On failure only an alert is shown; the status texts, command states and update loop
			// stay as they were.
			if (success)
			{
				InvalidateStatePropertiesAndCommands();
				// The status may have entered or left InProgress, so the update loop is re-checked
				// after the refresh.
				HandleTaskStatusUpdates();
			}
			else
			{
				await _dialogService.DisplayAlert(Resources.ServerCommunicationFailedTitle, Resources.ServerCommunicationFailedText, Resources.OKButtonText);
			}
		}

		/// <summary>
		/// Enable status updates for task with the status InProgress.
		/// </summary>
		public void StartTaskStatusUpdates()
		{
			// The flag is set before HandleTaskStatusUpdates runs, because that method reads it to
			// decide between starting and stopping.
			_taskStatusUpdatesEnabled = true;
			HandleTaskStatusUpdates();
		}

		/// <summary>
		/// Disable status updates for task.
		/// </summary>
		public void StopTaskStatusUpdates()
		{
			_taskStatusUpdatesEnabled = false;
			HandleTaskStatusUpdates();
		}
		
		private void TaskStepViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Complete's enabled state depends on every step being Done, so only that property
			// triggers a re-check.
			if (args.PropertyName == nameof(TaskStepViewModel.Done))
			{
				_complete.ChangeCanExecute();
			}
		}
		public ICommand Accept
		{
			get
			{
				// The command is built on first access and cached, so the same instance and its
				// CanExecute logic are returned afterward.
				return _accept ?? (_accept = new Command(async o =>
				{
					// IsBusy is cleared in finally, so the busy indicator is reset even when the
					// service call throws.
					IsBusy = true;
					try
					{
						bool result = await _serviceAgent.AcceptTask(_task);
						await HandleServiceResult(result);
					}
					finally
					{
						IsBusy = false;
					}
				}, o =>
				{
					// Allowed when committed, or when rejected with no status time or a status
					// time after today's midnight. Example: rejected today at 09:00 allows
					// acceptance; rejected yesterday does not.
					return ((TaskStatus.Committed == _task.TaskStatus)
						|| ((TaskStatus.Rejected == _task.TaskStatus)
							&& (_task.TaskStatusDateTime == null || _task.TaskStatusDateTime.Value > DateTime.Now.Date)));
				}));
			}
		}

		public DateTime? AssignedDate
		{
			get { return _task.AssignedDate; }
		}
		public string BookingNumber
		{
			get { return _task.BookingNumber; }
		}

		public int BookingLength
		{
			get { return _task.BookingLength; }
		}

		public int BookingPersons
		{
			get { return _task.BookingPersons; }
		}

		public ICommand CheckAllSteps
		{
			get
			{
				// Marks every checkbox step as done; enabled only while a debugger is attached.
				return _checkAllSteps ?? (_checkAllSteps = new Command(o =>
					{
						var chboxTaskSteps = _taskSteps.OfType<CheckboxTaskStepViewModel>();
						foreach (var taskStep in chboxTaskSteps)
						{
							taskStep.Done = true;
						}
					}, _ =>
					{
						return Debugger.IsAttached;
					}));
			}
		}

		public ICommand Complete
		{
			get
			{
				return _complete ?? (_complete = new Command(async o =>
				{
					// Declining the confirmation returns before IsBusy is set, so nothing is sent.
					if (!(await _dialogService.DisplayAlert(Resources.TaskDetailsCompleteTaskQuestionTitle, Resources.TaskDetailsCompleteTaskQuestionMessage, Resources.YesButtonText, Resources.NoButtonText)))
						return;
					IsBusy = true;
					try
					{
						// Only meter-reading steps contribute readings; a null step collection
						// passes null to the service.
						bool result = await _serviceAgent.CompleteTask(_task, _taskSteps?.OfType<ConsumptionMeterReadingTaskStepViewModel>()?.Select(ts => ts.TaskConsumptionMeterReading).ToList());
						await HandleServiceResult(result);
					}
					finally
					{
						IsBusy = false;
					}
				}, o =>
				{
					// A null step collection disables Complete. An empty one enables it, because
					// All over no items is true.
					return this.TaskStatus == TaskStatus.InProgress && (_taskSteps?.All(ts => ts.Done) ?? false); 
				}));
			}
		}

		public DateTime? CompleteBefore
		{
			get
			{
				return _task.CompleteBefore;
			}
		}

		public string CompleteBeforeText
		{
			get
			{
				if (_task.CompleteBefore != null)
				{
					// A booking deadline is formatted only when it falls on the assigned date;
					// other booking deadlines fall through to the "no time" text.
					if ("BookingEvent".Equals(_task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
					{
						if (_task.CompleteBefore.Value.Date == _task.AssignedDate)
						{
							// The period-status label is looked up under a key built from
							// "TaskPeriod_" and the status; a blank status shows "?".
							string statusText = !string.IsNullOrWhiteSpace(_task.NextPeriodStatus) ? Resources.ResourceManager.GetString("TaskPeriod_" + _task.NextPeriodStatus, Resources.Culture) : "?";
							return string.Format(Resources.TaskCompleteBeforeFmt, _task.CompleteBefore, statusText);
						}
					}
					else if ("AdhocEvent".Equals(_task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
					{
						return string.Format(Resources.TaskCompleteBeforeFmtNoStatus, _task.CompleteBefore);
					}
				}

				return Resources.TaskDetailsCompleteBeforeNoTime;
			}
		}

		public decimal? EstimatedMinutes
		{
			get
			{
				return _task.EstimatedMinutes;
			}
		}

		public string EstimatedTime
		{
			get
			{
				if (_task?.EstimatedMinutes != null)
				{
					// Example: 90 minutes gives the TimeSpan 1:30:00, shown as "1:30" with the
					// minutes padded to two digits.
					var timeSpan = TimeSpan.FromMinutes((double)_task.EstimatedMinutes.Value);
					return string.Format("{0}:{1:D2}", timeSpan.Hours, timeSpan.Minutes);
				}
				return null;
			}
		}

		public bool IsBusy {
			get { return _isBusy; }
			set
			{
				// Unlike the other setters, this one raises the change even when the value is
				// unchanged.
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}
		public bool IsReadMetersSelected
		{
			get { return _task.IsReadMetersSelected; }
		}

		public int LocalId
		{
			get { return _task.LocalId; }
		}

		public string NextPeriodStatus
		{
			get { return _task.NextPeriodStatus; }
		}

		public decimal NumberOfUnits
		{
			get { return _task.NumberOfUnits; }
		}

		public string PreviousPeriodStatus
		{
			get { return _task.PreviousPeriodStatus; }
		}

		public PropertyViewModel Property { get; private set; }

		public string PropertyNotes
		{
			get => _propertyNotes;
			set
			{
				if (_propertyNotes != value)
				{
					_propertyNotes = value;
					RaisePropertyChanged(nameof(this.PropertyNotes));
				}
			}
		}
		public ICommand Reject
		{
			get
			{
				return _reject ?? (_reject = new Command(async o =>
				{
					// Only a confirmed dialog leads to the reject call; declining does nothing.
					if (await _dialogService.DisplayAlert(
						Resources.RejectTaskDialogTitle,
						Resources.RejectTaskDialogMessage,
						Resources.YesButtonText,
						Resources.NoButtonText))
					{
						IsBusy = true;
						try
						{
							bool result = await _serviceAgent.RejectTask(_task);
							await HandleServiceResult(result);
						}
						finally
						{
							IsBusy = false;
						}
					}
				}, o =>
				{
					// Rejection is allowed from committed, accepted or in-progress status only.
					return new[] { TaskStatus.Committed, TaskStatus.Accepted, TaskStatus.InProgress }
						.Contains(_task.TaskStatus);
				}));
			}
		}

		public ICommand Start
		{
			get
			{
				return _start ?? (_start = new Command(async o =>
				{
					// The early check uses the later of the assigned date and StartAfter; a missing
					// StartAfter becomes DateTime.MinValue and leaves only the assigned date.
					// Example: assigned at midnight today and StartAfter at 14:00 gives 14:00, so
					// a start at 10:00 warns.
					if (new DateTime(Math.Max(this._task.AssignedDate.Ticks, (this._task.StartAfter ?? DateTime.MinValue).Ticks)) > DateTime.Now)
					{
						if (!(await _dialogService.DisplayAlert(
								Resources.TaskDetailsStartEarlyWarningTitle,
								Resources.TaskDetailsStartEarlyWarningMessage,
								Resources.YesButtonText,
								Resources.NoButtonText)))
							return;
					}
					// The late check uses the earlier of the end of the assigned day and
					// CompleteBefore; a missing CompleteBefore becomes DateTime.MaxValue. Example:
					// assigned at midnight today with CompleteBefore at 16:00 gives 16:00, so a
					// start at 17:00 warns.
					if (new DateTime(Math.Min(this._task.AssignedDate.AddDays(1).Ticks, (this._task.CompleteBefore ?? DateTime.MaxValue).Ticks)) < DateTime.Now)
					{
						if (!(await _dialogService.DisplayAlert(
								Resources.TaskDetailsStartLateWarningTitle,
								Resources.TaskDetailsStartLateWarningMessage,
								Resources.YesButtonText,
								Resources.NoButtonText)))
							return;
					}
					IsBusy = true;
					try
					{
						bool result = await _serviceAgent.StartTask(_task);
						await HandleServiceResult(result);
					}
					finally
					{
						IsBusy = false;
					}
				}, o =>
				{
					// Starting is allowed only from Accepted, so Accept must succeed first.
					return this.TaskStatus == TaskStatus.Accepted;
				}));
			}
		}

		public DateTime? StartAfter
		{
			get
			{
				return _task.StartAfter;
			}
		}

		public string StartAfterText
		{
			get
			{
				if (_task.StartAfter != null)
				{
					if ("BookingEvent".Equals(_task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
					{
						// As with CompleteBeforeText, a booking start time is formatted only when
						// it falls on the assigned date, here with the previous period status.
						if (_task.StartAfter.Value.Date == _task.AssignedDate)
						{
							string statusText = !string.IsNullOrWhiteSpace(_task.PreviousPeriodStatus) ? Resources.ResourceManager.GetString("TaskPeriod_" + _task.PreviousPeriodStatus, Resources.Culture) : "?";
							return string.Format(Resources.TaskStartAfterFmt, _task.StartAfter, statusText);
						}
					}
					else if ("AdhocEvent".Equals(_task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
					{
						return string.Format(Resources.TaskStartAfterFmtNoStatus, _task.StartAfter);
					}
				}

				return Resources.TaskDetailsStartAfterNoTime;
			}
		}
		
		/// <summary>
		/// Which type of event task
		/// Can have values: "BookingEvent" or "AdhocEvent"
		/// </summary>
		public string EventTaskType
		{
			get
			{
				return _task.EventTaskType;
			}
		}

		public string TaskDescription
		{
			get
			{
				// Task type ids 3 and 6 get a quantity prefix. Ad hoc events show "*"; others show
				// NumberOfUnits with up to two decimals, for example 2.50 becomes "2.5 x "
				// followed by the name.
				if (new[] { 3, 6 }.Contains(_task.TaskTypeId))
				{
					if (_task.EventTaskType.Equals("AdhocEvent"))
					{
						return "* x " + _task.TaskName;
					}
					else
					{
						return string.Format("{0:0.##} x {1}", _task.NumberOfUnits, _task.TaskName);
					}
				}
				return _task.TaskName;
			}
		}
		public string Description
		{
			get
			{
				return _task.Description;
			}
		}
		public string TaskName
		{
			get
			{
				return _task.TaskName;
			}
		}

		public TaskStatus TaskStatus
		{
			get
			{
				return _task.TaskStatus;
			}
		}
		public DateTime? TaskStatusDate
		{
			get
			{
				return _task.TaskStatusDateTime;
			}
		}
		public string TaskStatusLongText
		{
			get
			{
				// Elapsed time is shown only when the task is in progress and has both a status
				// time and an estimate; every other case uses the per-status format.
				if (_task.TaskStatus == TaskStatus.InProgress)
				{
					if (_task.TaskStatusDateTime != null)
					{
						if (_task.EstimatedMinutes != null)
						{
							// Elapsed time is measured from the status change time. Example: 1
							// hour 5 minutes in gives "1:05".
							var usedTime = DateTime.Now - _task.TaskStatusDateTime.Value;
							var usedTimeStr = string.Format("{0}:{1:D2}", usedTime.Hours, usedTime.Minutes, usedTime.Seconds);
							return string.Format(
								Resources.ResourceManager.GetString("TaskStatusLongTextFmt_InProgressTimeSpent"),
								usedTimeStr);
						}
					}
				}
				// The format string is looked up by a key built from "TaskStatusLongTextFmt_" and
				// the enum name, and is filled with the status time.
				return string.Format(
					Resources.ResourceManager.GetString("TaskStatusLongTextFmt_" + _task.TaskStatus),
					_task.TaskStatusDateTime);
			}
		}

		public string TaskStatusShortText
		{
			get
			{
				return Resources.ResourceManager.GetString("TaskStatusShortText_" + _task.TaskStatus);
			}
		}

		public ObservableCollection<TaskStepViewModel> TaskSteps
		{
			get
			{
				return _taskSteps;
			}
			set
			{
				if (value != _taskSteps)
				{
					_taskSteps = value;
					RaisePropertyChanged("TaskSteps");
					// Complete depends on the steps, so replacing the collection re-evaluates it.
					_complete?.ChangeCanExecute();
				}
			}
		}
		
		public string TaskTimeSpan
		{
			get
			{
				string str = null;
				// Booking events show a part only when its time falls on the assigned date; other
				// event types show any time that is present.
				if ("BookingEvent".Equals(_task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
				{
					if (_task.StartAfter.HasValue)
					{
						if (_task.StartAfter.Value.Date == _task.AssignedDate)
						{
							str = string.Format(
								Resources.TaskStartAfterShortFmt,
								_task.StartAfter,
								_task.PreviousPeriodStatus);
						}
					}
					if (_task.CompleteBefore.HasValue)
					{
						if (_task.CompleteBefore.Value.Date == _task.AssignedDate)
						{
							// When the start part is missing, the text begins with " / ", and
							// TrimStart removes it. Example: only a deadline gives " / X", which
							// becomes "X".
							str = $"{str} / {string.Format(Resources.TaskCompleteBeforeShortFmt, _task.CompleteBefore, _task.NextPeriodStatus)}".TrimStart(new[] { ' ', '/' });
						}
					}
				}
				else
				{
					if (_task.StartAfter.HasValue)
						str = string.Format(Resources.TaskStartAfterShortFmtNoStatus, _task.StartAfter);
					if (_task.CompleteBefore.HasValue)
						str = $"{str} / {string.Format(Resources.TaskCompleteBeforeShortFmtNoStatus, _task.CompleteBefore)}".TrimStart(new[] { ' ', '/' });
				}
				// With neither time present, or both parts blank, the "no time span" text is
				// shown.
				if (string.IsNullOrWhiteSpace(str))
				{
					str = Resources.TaskNoTimeSpan;
				}
				return str;
			}
		}

		public string NextArrivalDate
		{
			get
			{
				// The format with a status is used only when the next period status is not blank.
				if (!string.IsNullOrWhiteSpace(_task.NextPeriodStatus))
				{
					return string.Format(Resources.NextArrivalDateFmt, _task.NextArrivalDate, _task.NextPeriodStatus);
				}
				else
				{
					return string.Format(Resources.NextArrivalDateFmtNoStatus, _task.NextArrivalDate);
				}
			}
		}

		public int TaskId
		{
			get
			{
				return _task.TaskId;
			}
		}

		public int EventId
		{
			get
			{
				return _task.EventId;
			}
		}

		public bool IsReadyForService
		{
			get
			{
				return _task.ReadyForService;
			}
		}

		public bool HasPictures
		{
			get
			{
				if (_dataAccessManager == null)
					return false;

				// The first read with no cached value starts the lookup and returns false. When
				// the lookup finishes, the setter raises the change so bindings read the cached
				// value.
				if (!hasPictures.HasValue)
				{
					UpdateHasPictures();
					return false;
				}

				return hasPictures.Value;
			}
			set
			{
				hasPictures = value;
				RaisePropertyChanged("HasPictures");
			}
		}
	
		private async void UpdateHasPictures()
		{
			var pics = await _dataAccessManager.GetPropertyImagesAsync(this.Property.Id, CancellationToken.None);
			// True only when more than one image is returned; a null list gives false, since a
			// lifted comparison with null is false.
			HasPictures = pics?.Count > 1;
		}
		
		private readonly ICultureProvider _cultureProvider;
		private DataAccessManager _dataAccessManager;
		private DialogService _dialogService;
		private LanguageHelper _languageHelper;
		private ServiceAgent _serviceAgent;
		/// <summary>
		/// Every display property reads this record on each access, so re-raising a property name
		/// is enough to refresh its text.
		/// </summary>
		private Task _task;
		private bool _taskStatusUpdatesEnabled;
		private System.Threading.Tasks.Task _taskStatusUpdatesTask;
		/// <summary>
		/// Set together with _taskStatusUpdatesTask when a loop starts and cancelled when it stops;
		/// the source itself is not cleared.
		/// </summary>
		private CancellationTokenSource _taskStatusUpdatesCancellationSource;
		public ObservableCollection<EventNote> eventNotes;
		private Command _accept;
		private Command _checkAllSteps;
		private Command _complete;
		private bool _isBusy;
		private string _propertyNotes;
		private Command _reject;
		private Command _start;
		private ObservableCollection<TaskStepViewModel> _taskSteps;
		/// <summary>
		/// Null means the image lookup has not yet completed; once set, it is cached for the life
		/// of the view model.
		/// </summary>
		private bool? hasPictures;
	}
}
