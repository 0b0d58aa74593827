/*
 * Runs the page for creating an event note or viewing an existing one with its pictures. Callers
 * build the navigation data with one of the GetBundle overloads, and Init reads it back by the
 * same keys. Init sets up EventNoteViewModel either for a new note on an event id or for a given
 * note, whose saved images it then loads. The camera and gallery commands check and request
 * permissions, resize the chosen file to a second path and add that path to the view model. Done
 * saves the note with the collected images before popping the page, and a shared canComplete flag
 * is the can-execute test for Done and both media commands.
 */
using FreshMvvm;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using VelnoRio.Mobile.SupplierApp.Services;

namespace VelnoRio.Mobile.SupplierApp
{
    class EventNotePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Keys shared by GetBundle and Init; a bundle carries either an event id or a note, and in
        /// both cases the house reference number.
        /// </summary>
        const string ConstHouseRefNo = "HOUSE_REF_NO";
        const string ConstEventId = "EVENT_ID";
        const string ConstEventNote = "EVENT_NOTE";

        readonly EventNoteDataHelper eventNoteDataHelper;
        readonly IImageService imageService;
        readonly EventNoteService eventNoteService;
        readonly DialogService dialogService;

        ICommand revert;
        Command done;
        Command takePicture;
        Command pickPhoto;

        public static PageBundle GetBundle(int eventId, string houseRefNo)
        {
            PageBundle bundle = new PageBundle();
            bundle.AddObject(ConstEventId, eventId).AddObject(ConstHouseRefNo, houseRefNo);
            return bundle;            
        }

        public static PageBundle GetBundle(EventNote note, string houseRefNo)
        {
            PageBundle bundle = new PageBundle();
            bundle.AddObject(ConstEventNote, note).AddObject(ConstHouseRefNo, houseRefNo);
            return bundle;
        }

        /// <summary>
        /// Backing ViewModel for this page. Used for consistency with other pages
        /// </summary>
        /// <returns>The view model.</returns>
        public EventNoteViewModel ViewModel { get; } = new EventNoteViewModel();
        
        /// <summary>
        /// Bool to completion marks (camera opening marks etc).
        /// Prevents apps from going to far without some validation 
        /// </summary>
        bool canComplete = true;

        public EventNotePageModel(IImageService imageService, EventNoteService eventNoteService, EventNoteDataHelper eventNoteDataHelper, DialogService dialogService)
        {
            this.imageService = imageService;
            this.eventNoteService = eventNoteService;
            this.eventNoteDataHelper = eventNoteDataHelper;
            this.dialogService = dialogService;
        }

        /// <param name="initData">Init data.</param>
        public override async void Init(object initData)
        {
            PageBundle data = initData as PageBundle;
            // A missing or non-int event id becomes 0, because `as int?` yields null and ??
            // supplies the default.
            int eventId = data.GetObject(ConstEventId) as int? ?? 0;
            string houseRefNo = data.GetObject(ConstHouseRefNo) as string;

            EventNote eventNote = data.GetObject(ConstEventNote) as EventNote;
            // A note in the bundle takes priority and is shown with IsEditMode false and its saved
            // pictures loaded; without one, a new editable note is created for the event id.
            if (eventNote != null)
            {
                ViewModel.Initialize(houseRefNo, eventNote);
                await ViewModel.LoadPictures(eventNoteDataHelper);
            }
            else {
                ViewModel.Initialize(houseRefNo, eventId);
            }                       
        }      

        /// <summary>
        /// Revert command that pops to previous page
        /// </summary>
        /// <value>The revert.</value>
        public ICommand Revert => revert ?? (revert = new Command(async () =>
        {         
            // Both flags are passed as false to the FreshMvvm pop call.
            await CoreMethods.PopPageModel(false, false);
        }));

        /// <summary>
        /// Done command. Saves the event note with its images and pops to previous page
        /// </summary>
        public ICommand Done => done ?? (done = new Command(async (o) =>
        {
             // A title that is null, empty or whitespace blocks saving; the user sees an alert and
             // the page stays open.
             if (string.IsNullOrWhiteSpace(ViewModel.EventNote.Title))
             {
                 await dialogService.DisplayAlert(Resources.EventNoteMissingTitle_Title, Resources.EventNoteMissingTitle_Note, Resources.OKButtonText);
                 return;
             }

            // Done is disabled before the save begins, so a further tap cannot start a second save
            // while this one is pending.
            canComplete = false;
            done.ChangeCanExecute();
            // Only the underlying EventNoteImage models are passed, not their view-model wrappers.
            await eventNoteService.CreateEventNote(ViewModel.EventNote, ViewModel.EventNoteImages.Select(e => e.Image));             
            await CoreMethods.PopPageModel(false, false);
        }, (o) => canComplete));

        public ICommand TakePicture => takePicture ?? (takePicture = new Command(async (o) =>
        {
            try {
                // Disables Done and this command while the camera flow runs; the finally below
                // restores both on every exit, including the early returns.
                canComplete = false;
                done.ChangeCanExecute();
                takePicture.ChangeCanExecute();

                // If the media plugin cannot initialize, the command ends here and the finally
                // re-enables the buttons.
                if (!await CrossMedia.Current.Initialize())
                    return;

                var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Camera and storage must both be granted; if either is missing, both are
                // requested together, and only the statuses present in the result replace the ones
                // checked above.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    // The explanation dialog is shown before the system prompt, and only when the
                    // platform reports that a rationale is due for the camera.
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await dialogService.DisplayAlert(Resources.CameraPermissionTitle, Resources.CameraPermissionText, Resources.OKButtonText);
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    
                    if (results.ContainsKey(Permission.Camera))
                        cameraStatus = results[Permission.Camera];

                    if (results.ContainsKey(Permission.Storage))
                        storageStatus = results[Permission.Storage];
                }

                // A photo is taken only when a camera is available, capture is supported and both
                // permissions are granted; every other case ends in a snack message instead.
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // The file goes to the "Receipts" directory, named from the current UTC time
                    // in invariant yyyyMMdd_HHmmss form, and is kept out of the photo album.
                    var cameraOptions = new StoreCameraMediaOptions
                    {
                        Directory = "Receipts",
                        Name = FormattableString.Invariant($"{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg"),
                        SaveToAlbum = false,
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 92
                    };

                    var file = await CrossMedia.Current.TakePhotoAsync(cameraOptions);
                    
                    // A null file ends the command without adding anything, and the finally still
                    // restores the buttons.
                    if (file == null)
                        return;

                    var originalPath = file.Path;
                    // The resized copy is written to the original path with "resize" appended, so
                    // a file ending a.jpg yields a.jpgresize; only that copy is added to the note.
                    var resizedImagePath = file.Path + "resize";
                    imageService.ResizeImage(originalPath, resizedImagePath, 1000f, 1000f, 85);

                    // Add finalized photo to observable collections
                    ViewModel.AddEventNoteImage(resizedImagePath);
                }
                else
                {
                    DependencyService.Get<IUserNotificationService>().Snack(Resources.CameraPermissionSnackText, 2000);
                }

            }
            finally
            {
                canComplete = true;
                done.ChangeCanExecute();
                takePicture.ChangeCanExecute();
            }
        }, (o) => canComplete));

        public ICommand PickPhoto => pickPhoto ?? (pickPhoto = new Command(async (o) =>
        {
            try
            {
                // Same guard as TakePicture: Done and this command stay disabled until the finally
                // runs.
                canComplete = false;
                done.ChangeCanExecute();
                pickPhoto.ChangeCanExecute();
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.MediaLibrary);
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Here media library and storage are both required, while the rationale dialog
                // depends on the media library permission alone.
                if (status != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.MediaLibrary))
                    {
                        await dialogService.DisplayAlert(Resources.StoragePermissionTitle, Resources.StoragePermissionText, Resources.OKButtonText);
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage, Permission.MediaLibrary });

                    if (results.ContainsKey(Permission.MediaLibrary))
                        status = results[Permission.MediaLibrary];

                    if (results.ContainsKey(Permission.Storage))
                        storageStatus = results[Permission.Storage];
                }

                if (status == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // The picker is resolved through DependencyService; a null or empty path adds
                    // nothing and shows no message.
                    var originalPath = await DependencyService.Get<IPhotoPickerService>().GetImagePathAsync();

                    if (!string.IsNullOrEmpty(originalPath))
                    {
                        // As with the camera, the resized copy path is the original path plus
                        // "resize".
                        var resizedImagePath = originalPath + "resize";
                        imageService.ResizeImage(originalPath, resizedImagePath, 1000f, 1000f, 85);

                        // Add finalized photo to observable collections
                        ViewModel.AddEventNoteImage(resizedImagePath);
                    }
                }
                else
                {
                    // Shown only when permissions end up missing, not when the picker returns no
                    // path.
                    DependencyService.Get<IUserNotificationService>().Snack(Resources.StoragePermissionSnackText, 2000);
                }
            }
            finally
            {
                canComplete = true;
                done.ChangeCanExecute();
                pickPhoto.ChangeCanExecute();
            }
        }, (o) => canComplete));
    }
}
