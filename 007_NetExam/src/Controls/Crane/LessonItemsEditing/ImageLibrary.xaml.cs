/*
 * A WPF control that lists image previews grouped by subject, lets the user add images from disk
 * or delete their own images, and returns the chosen image to a hosting question editor. Changing
 * the content kind or the subject, or the control becoming visible, calls
 * subjectListView_SelectionChanged. That starts a BackgroundWorker which fetches preview byte
 * arrays for the subject's categories, using either the user source or the official/standard
 * source. On completion the previews are stored in _allLoadedImages and shown 100 per page, while
 * ImageToDataDictionary maps each preview array back to the data used to load the full image.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Data;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Microsoft.Practices.Unity;
using NetExam.Controls.Crane.LessonItemsEditing.ViewModels;
using NetExam.Converters;
using NetExam.Utils;
using NetExamClient.NetExamSrvClient;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities.DataRepository;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Image = Dorleria.NetExam.Infrastructure.Entities.Image;

namespace NetExam.Controls.Crane.LessonItemsEditing
{
	public partial class ImageLibrary
	{
	    #region Fields
        /// <summary>
        /// Every preview from the last completed load; pages are slices of this list, and it is
        /// replaced whenever a load finishes.
        /// </summary>
        private List<byte[]> _allLoadedImages = new List<byte[]>();
	    /// <summary>
	    /// With 250 previews there are pages 0, 1 and 2, holding 100, 100 and 50 items.
	    /// </summary>
	    private const int PAGE_SIZE = 100;

	    /// <summary>
	    /// Zero-based index of the page on screen; reset to 0 after each load.
	    /// </summary>
	    private int _currentPageIndex;
        #endregion

	    #region Dependencies
        public static readonly DependencyProperty LessonItemKindProperty =
			DependencyProperty.Register("LessonItemKind", typeof(LessonKind), typeof(ImageLibrary));

        public static readonly DependencyProperty SubjectListProperty =
            DependencyProperty.Register("SubjectList", typeof(ObservableCollection<IGrouping<string, QuestionCategory>>), typeof(ImageLibrary));

        public static readonly DependencyProperty SelectedContentKindProperty =
            DependencyProperty.Register("SelectedContentKind", typeof(ContentCategories), typeof(ImageLibrary), 
            new PropertyMetadata((s, ea) =>
            {
                // Property-changed callback: it reloads previews for the new kind and selects the
                // first subject if none is selected.
                var iml = s as ImageLibrary;
                if (iml == null)
                    return;
                iml.subjectListView_SelectionChanged(null, null);
                if (iml.subjectListView.SelectedIndex == -1)
                    iml.subjectListView.SelectedIndex = 0;
                // LectorsTests enables the add button, OfficialTests disables it, and any other
                // kind leaves it as it was.
                iml.BtnAddImage.IsEnabled = (ContentCategories) ea.NewValue == NetExamClient.NetExamSrvClient.ContentCategories.LectorsTests
                    ? true
                    : (ContentCategories) ea.NewValue == NetExamClient.NetExamSrvClient.ContentCategories.OfficialTests
                        ? false
                        : iml.BtnAddImage.IsEnabled;
            }));

        // Dependency Property
        public static readonly DependencyProperty SelectedSubjectProperty =
            DependencyProperty.Register("SelectedSubject", typeof(IGrouping<string, QuestionCategory>), typeof(ImageLibrary),
                new PropertyMetadata((s, ea) => (s as ImageLibrary)?.subjectListView_SelectionChanged(null, null)));

	    #endregion

        #region Services Injection

        /// <summary>
        /// Filled in by Unity through BuildUp in the constructor; none of these is usable before
        /// that call.
        /// </summary>
        [Dependency]
        public IImagesService ImagesService { get; set; }
		
        [Dependency]
        public IQuestionCategoryService QuestionCategoryService { get; set; }

	    [Dependency]
	    public IUnitOfWork UnitOfWork { get; set; }

        #endregion

        #region Methods

        public ImageLibrary()
	    {
	        // Must run first, because the subject query below needs QuestionCategoryService.
	        this.BuildUp();

	        // Assigned before InitializeComponent; the property raises no change notification, so
	        // bindings created from XAML only see a value already present.
	        ContentCategories = new List<Tuple<ContentCategories, string>>
	        {
	            Tuple.Create(NetExamClient.NetExamSrvClient.ContentCategories.OfficialTests, LocalizationService.Instance.GetValueOrDefault("ImageLibrary.OfficialTests", "Базовые изображения")),
	            Tuple.Create(NetExamClient.NetExamSrvClient.ContentCategories.LectorsTests, LocalizationService.Instance.GetValueOrDefault("ImageLibrary.LectorsTests", "Изображения преподавателя"))
	        };

            // Adds the theme-specific "NoImage" bitmap before the markup loads, so references to
            // that key can resolve.
            InitializeAdditionalResources();
            InitializeComponent();

	        // Subjects are fetched once per process into a static cache shared by all instances,
	        // and never in the designer. Grouping by name ignores case under the current culture,
	        // so "Math" and "math" form one subject.
	        if (!this.IsInDesignMode() && (_subjectsCache?.Count ?? 0) < 1)
	        {
	            _subjectsCache =
	                new ObservableCollection<IGrouping<string, QuestionCategory>>(
	                    QuestionCategoryService.GetSubjectList()
	                        .GroupBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            }

            SubjectList = _subjectsCache;
	        _imageLoader.WorkerSupportsCancellation = true;
	        _imageLoader.DoWork += imageLoader_DoWork;
	        _imageLoader.RunWorkerCompleted += imageLoader_RunWorkerCompleted;
	        // Extended selection lets the delete button act on several previews at once.
	        imagesView.SelectionMode = SelectionMode.Extended;
	    }

	    private void InitializeAdditionalResources()
	    {
	        Resources.MergedDictionaries.Add(new ResourceDictionary
	        { { "NoImage", new BitmapImage(new Uri(@"pack://application:,,,/NetExam;component/Pics/" + CommonConfiguration.ThemeStyleName + "/no_image.png")) } });
	    }

        #endregion Methods

        /// <summary>
        /// Static and overwritten by every preview fetch, so it holds only the id-to-preview map
        /// from the most recent request.
        /// </summary>
        static IDictionary<Guid,byte[]> _imagePreviewsMap = new Dictionary<Guid, byte[]>();

        #region Properties

	    public LessonKind LessonItemKind
		{
			get { return (LessonKind)GetValue(LessonItemKindProperty); }
			set { SetValue(LessonItemKindProperty, value); }
		}

        public ObservableCollection<IGrouping<string, QuestionCategory>> SubjectList
        {
            get { return (ObservableCollection<IGrouping<string, QuestionCategory>>)GetValue(SubjectListProperty); }
            set { SetValue(SubjectListProperty, value); }
        }

        public IEnumerable<Tuple<ContentCategories, string>> ContentCategories { get; private set; }

        public ContentCategories SelectedContentKind
        {
            get { return (ContentCategories)GetValue(SelectedContentKindProperty); }
            set { SetValue(SelectedContentKindProperty, value); }
        }

	    private static ObservableCollection<IGrouping<string, QuestionCategory>> _subjectsCache;
        public IGrouping<string, QuestionCategory> SelectedSubject
        {
            get { return (IGrouping<string, QuestionCategory>)GetValue(SelectedSubjectProperty); }
            set { SetValue(SelectedSubjectProperty, value); }
        }

        /// <summary>
        /// Arrays compare by reference here, so lookups succeed only with the exact array instances
        /// placed into imagesView.
        /// </summary>
        public readonly Dictionary<byte[], ImageData> ImageToDataDictionary = new Dictionary<byte[], ImageData>();

	    /// <summary>
	    /// Requires a selected item; the selected preview array is the key into
	    /// ImageToDataDictionary.
	    /// </summary>
	    public ImageData SelectedImageData => ImageToDataDictionary[(byte[])imagesView.SelectedItem];
	    /// <summary>
	    /// Returns the full-size bytes loaded through ImageData.LoadImage, falls back to the
	    /// preview bytes when that yields null, and returns null when nothing is selected.
	    /// </summary>
	    public byte[] SelectedImage
	    {
	        get
	        {
	            if (imagesView.SelectedItem == null)
	                return null;

                var selectedImg = SelectedImageData.LoadImage(ImagesService);
	            if (selectedImg != null)
	                return selectedImg.BigImage;
	            return (byte[])imagesView.SelectedItem;
	        }
	    }

        /// <summary>
        /// Each read creates a new RelayCommand; its CanExecute is re-queried after LoadPage calls
        /// InvalidateRequerySuggested.
        /// </summary>
        public ICommand NextPageCommand => new RelayCommand(_ => LoadPage(_currentPageIndex + 1), _ => CanGoToNextPage);

	    public ICommand PrevPageCommand => new RelayCommand(_ => LoadPage(_currentPageIndex - 1), _ => CanGoToPreviousPage);

	    /// <summary>
	    /// With 250 previews, page 1 gives 200 &lt; 250 (next allowed); page 2 gives 300 &lt; 250
	    /// (not allowed).
	    /// </summary>
	    private bool CanGoToNextPage => (_currentPageIndex + 1) * PAGE_SIZE < _allLoadedImages.Count;

	    private bool CanGoToPreviousPage => _currentPageIndex > 0;

	    #endregion

        #region Event handlers

        /// <summary>
        /// Only images that GetUserImageOrDefault finds are deleted, and other selections are
        /// skipped. The list is then reloaded.
        /// </summary>
        private void BtnDelImage_Click(object sender, RoutedEventArgs e)
        {
            foreach (var selectedItem in imagesView.SelectedItems.OfType<byte[]>())
            {
                var imageId = ImageToDataDictionary[selectedItem].Id;
                var image = ImagesService.GetUserImageOrDefault(imageId);
                if (image != null)
                    ImagesService.Delete(image);
            }
            subjectListView_SelectionChanged(null, null);
        }

        /// <summary>
        /// Adds the chosen files to the first category of the selected subject, then commits once
        /// and reloads the list.
        /// </summary>
        private void BtnAddImage_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedSubject == null)
			{
			    MsgWindow.Show(((App)System.Windows.Application.Current).MainWindow, "Выберите категорию, в которую будет добавлена картинка");
				return;
			}

			var fod = new Microsoft.Win32.OpenFileDialog
			{
				Multiselect = true,
				DefaultExt = "",
				Filter = "image Files|*.jpg;*.gif;*.bmp;*.png;",
			};
			
		    if (fod.ShowDialog() != true)
		    {
		        return;
		    }

		    var selectedFiles = fod.FileNames.Select(fn => new Tuple<string, FileInfo>(fn, new FileInfo(fn))).ToArray();
		    // 1048576 bytes is one mebibyte; only files strictly smaller than that are added.
		    var files = selectedFiles.Where(f => f.Item2.Length < 1048576).Select(fi => fi.Item1);
		    var bigOnes = selectedFiles.Where(fi => fi.Item2.Length >= 1048576).Select(fi => fi.Item1).ToArray();

		    // Beyond ten oversized files a single summary message is shown; otherwise each
		    // oversized path is listed.
		    if (bigOnes.Length > 0)
		        if (bigOnes.Length > 10)
		            MsgWindow.Show("Более десяти файлов имеют размер более одного мегабайта. Они не будут добавлены.");
		        else
		        {
		            var message = new StringBuilder();
		            message.Append(bigOnes.Length == 1
		                ? "Размер этого файла превышает один мегабайт, он не будет добавлен:\n"
		                : "Размер этих файлов превышает один мегабайт, они не будут добавлены:\n");
		            foreach (var s in bigOnes)
		                message.Append(s + "\n");
		            MsgWindow.Show(message.ToString());
		        }

		    // The total includes the oversized files too. At 15728640 bytes (15 MiB) or more
		    // nothing is added at all, even after the oversized warning has been shown.
		    if (selectedFiles.Sum(f => f.Item2.Length) >= 15728640)
                // 15 megabytes, just to be sure
		    {
                MsgWindow.Show("Суммарный размер добавляемых файлов должен быть меньше 15 мб.");
		        return;
		    }

            // A subject groups categories that share a name; every file goes into the first one.
            foreach (var fileName in files)
                AddImage(fileName, SelectedSubject.FirstOrDefault());

		    // AddImage only inserts, so this single commit stores all of the inserted images
		    // together.
		    UnitOfWork.CommitTransaction();
		    subjectListView_SelectionChanged(null, null);
		}

		private void selectButton_Click(object sender, RoutedEventArgs e)
		{
			if (imagesView.SelectedItem == null)
			{
			    MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("ImageLibrary.SelectImage", "Выберите изображение."));
				return;
			}

		    // A binding on Visibility means the control is hosted by another view, whose data item
		    // receives the result.
		    var contextBindingExpression = BindingOperations.GetBindingExpression(this, VisibilityProperty);
            if (contextBindingExpression != null) //  этот контрол показан в контексте какого-то другого
            {
                var questionEditorModel = contextBindingExpression.DataItem as QuestionEditorViewModel;
                // A data item of any other type leaves everything unchanged, including visibility.
                if (questionEditorModel == null)
                    return;

                questionEditorModel.ImgLibVisibility = Visibility.Collapsed;
                questionEditorModel.Image = new ImageConverter().Convert(SelectedImage, null, null, null) as BitmapImage;
                questionEditorModel.ImageData = SelectedImageData;
            }
            else
            {
                // Lets the owner tell a user close apart from other ways of hiding the control;
                // HandleVisibleChanged resets it.
                IsUserClosed = true;
                Visibility = Visibility.Collapsed;
            }
		}

        public bool IsUserClosed;
        private readonly BackgroundWorker _imageLoader = new BackgroundWorker();


        private void HandleCancel(object sender, RoutedEventArgs e)
		{
            // Clearing the selection makes SelectedImage return null after cancelling.
            imagesView.SelectedItems.Clear();
            var contextBindingExpression = BindingOperations.GetBindingExpression(this, VisibilityProperty);
            if (contextBindingExpression != null) //  этот контрол показан в контексте какого-то другого
                ((QuestionEditorViewModel)contextBindingExpression.DataItem).ImgLibVisibility = Visibility.Collapsed;
            else
            {
                IsUserClosed = true;
                Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Reads the whole file, rejects images under 200 pixels in either dimension with a
		/// message, and otherwise inserts an Image with full bytes and a JPEG thumbnail 100 pixels
		/// high. Id and Name come from two separate new GUIDs.
		/// </summary>
		private void AddImage(string fileName, QuestionCategory curCategory)
		{
            var fileInfo = new FileInfo(fileName);
            // Files reaching this method are under one mebibyte, so the length fits in an int.
            var numBytes = Convert.ToInt32(fileInfo.Length);
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var imgBytes = new byte[numBytes];

                fs.Read(imgBytes, 0, numBytes);

                var bi = ImageConverter.ConvertBytesToImage(imgBytes);
                if (bi.PixelHeight < 200 || bi.PixelWidth < 200)
                {
					MsgWindow.Show(((System.Windows.Application)App.Current).MainWindow, "Минимальный размер изображения: 200х200 пикселей");
					return;
				}

                // сразу формируем image
                var image = new Image
                {
					Id = Guid.NewGuid(),
					IsUserOwner = true,
					Name = Guid.NewGuid().ToString(),
                    CategoryId = curCategory.Id,
                    QuestionCategory = curCategory,
                    BigImage = imgBytes
                };

                // Scale makes the thumbnail height 100. For a 400 wide by 300 high image, scale is
                // 3, giving 133 by 100.
                var scale = bi.PixelHeight / 100d;
                var thumbnailHeight = (int)(bi.PixelHeight / scale);
                var thumbnailWidth = (int)(bi.PixelWidth / scale);
                // The file is opened a second time through System.Drawing; the always-false abort
                // callback and IntPtr.Zero are the arguments GetThumbnailImage expects.
                using (var originalImage = System.Drawing.Image.FromFile(fileName))
                using (var thumbnailImage = originalImage.GetThumbnailImage(thumbnailWidth, thumbnailHeight, () => false, IntPtr.Zero))
                using (var ms = new MemoryStream())
                {
                    thumbnailImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.SmallImage = ms.ToArray();
                }

                // Not committed here; the caller commits after all files.
                ImagesService.Insert(image, curCategory.Id);
            }
		}

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible matters, because that is when the list is refreshed.
            if (!(bool)e.NewValue)
                return; // Visible == false, this event is useless

            if (SelectedContentKind == NetExamClient.NetExamSrvClient.ContentCategories.OfficialTests)
                BtnAddImage.IsEnabled = false;
            if (SelectedContentKind == NetExamClient.NetExamSrvClient.ContentCategories.LectorsTests)
                BtnAddImage.IsEnabled = true;

            // Each showing starts as not closed by the user, and previews are reloaded.
            IsUserClosed = false;
            subjectListView_SelectionChanged(null, null);
        }

        private void LoadPage(int pageIndex)
        {
            // double-check paging options
            if (pageIndex < 0 || (pageIndex * PAGE_SIZE) >= _allLoadedImages.Count)
            {
                return;
            }
            _currentPageIndex = pageIndex;
            imagesView.Items.Clear();
            imagesView.Items.AddRange(_allLoadedImages
                .Skip(pageIndex * PAGE_SIZE)
                .Take(PAGE_SIZE));

            // Makes WPF re-evaluate the next/previous CanExecute for the new page.
            CommandManager.InvalidateRequerySuggested();
            GC.Collect();
        }

        /// <summary>
        /// The single entry point for reloading, used by every trigger in the control.
        /// </summary>
        private void subjectListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No subject means there is nothing to load, so the view is just emptied.
            if (SelectedSubject == null)
            {
                imagesView.Items.Clear();
                return;
            }

            // A request made while a load is running is dropped; the running load finishes with
            // the subject it started with.
            if (_imageLoader.IsBusy)
                return;

            // Disabled until RunWorkerCompleted so no interaction happens during the load.
            IsEnabled = false;
            imagesView.Items.Clear();
            var curSubject = SelectedSubject;
            this.Cursor = Cursors.Wait;
            _imageLoader.RunWorkerAsync(curSubject);
            imageDefault.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on the worker thread, so the cursor changes are posted to the UI dispatcher.
        /// </summary>
        private void imageLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Func<Cursor>(() => Mouse.OverrideCursor = Cursors.Wait));
            e.Result = LoadImagesForCurrentCategory((IGrouping<string, QuestionCategory>)e.Argument);
            this.Dispatcher.BeginInvoke(new Func<Cursor>(() => Mouse.OverrideCursor = null));
        }

        /// <summary>
        /// Runs back on the UI thread. After an error the message is shown and an empty list is
        /// used, so the "no image" placeholder appears.
        /// </summary>
        private void imageLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            if (e.Error != null)
            {
                Mouse.OverrideCursor = null;
                MsgWindow.Show(e.Error.Message);
            }
            _allLoadedImages = e.Error == null ? (List<byte[]>)e.Result : new List<byte[]>();
            _currentPageIndex = 0;
            LoadPage(_currentPageIndex);
            imageDefault.Visibility = imagesView.Items.Count != 0 ? Visibility.Collapsed : Visibility.Visible;
            IsEnabled = true;
        }

        List<byte[]> LoadImagesForCurrentCategory(IEnumerable<QuestionCategory> qc)
        {
            bool isUserOwner=false;
            // SelectedContentKind is a dependency property, so it is read on the UI thread via a
            // synchronous Invoke. LectorsTests selects the user images.
            this.Dispatcher.Invoke((Func<bool>)(() => { return isUserOwner = SelectedContentKind == NetExamClient.NetExamSrvClient.ContentCategories.LectorsTests; }));

            if (!isUserOwner)
                return GetNonUserImages(qc);
            return GetUserImages(qc);
        }

        private List<byte[]> GetNonUserImages(IEnumerable<QuestionCategory> qc)
        {
            // Materialised once because it is enumerated again below.
            qc = qc.ToArray();

            // If every category has an empty TestTypeId, or there are no categories, standard
            // images are used; otherwise official ones.
            return qc.All(category => category.TestTypeId == Guid.Empty) 
                ? GetStandardImages(qc) 
                : GetOfficialImages(qc);
        }

        private List<byte[]> GetOfficialImages(IEnumerable<QuestionCategory> qc)
        {
            // One (TestTypeId, ImageId) pair per question with an image; pairs are not
            // de-duplicated, unlike the user path.
            var imageSources = qc.SelectMany(qc2 =>
                qc2.Questions
                    .Select(q => q.ImageId)
                    .Where(imageId => imageId.HasValue)
                    .Select(imageId => (qc2.TestTypeId, imageId.Value))
            ).ToArray();

            // Previews come back in the same order as imageSources, so index i links a preview to
            // its source.
            var imagePreviewList = GetOfficialImagePreviewListByIds(imageSources);

            for (var i = 0; i < imageSources.Length; i++)
                //  картинка-превью добавлена первой в словарик, то есть, их размеры совпадают
                ImageToDataDictionary[imagePreviewList[i]] = new OfficialImageData(imageSources[i].Item2, imageSources[i].Item1);

            return imagePreviewList;
        }

        /// <summary>
        /// Ids returned by the loader are de-duplicated before previews are fetched, and each
        /// preview is mapped to a UserImageData.
        /// </summary>
        private List<byte[]> GetImagesFromUserDb(IEnumerable<QuestionCategory> qc, Func<IEnumerable<Guid>, IEnumerable<Guid>> imageIdsLoader) {
            var ids = qc.Select(c => c.Id).ToList();
            var imageGuidList = imageIdsLoader(ids).Distinct().ToArray();
            var imagePreviewList = GetImagePreviewListFromUserDbByIds(imageGuidList);

            for (var i = 0; i < imageGuidList.Length; i++)
                //  картинка-превью добавлена первой в словарик, то есть, их размеры совпадают
                ImageToDataDictionary[imagePreviewList[i]] = new UserImageData(imageGuidList[i]);

            return imagePreviewList;
        }

        /// <summary>
        /// The service must return an entry for every requested id; a missing id makes the indexer
        /// throw KeyNotFoundException, which surfaces as the worker's error.
        /// </summary>
        private List<byte[]> GetImagePreviewListFromUserDbByIds(Guid[] imgGuidList)
        {
            var imagePreviewList = new List<byte[]>();

            _imagePreviewsMap = ImagesService.GetSmallImagesFromUserDb(imgGuidList);
            imagePreviewList.AddRange(imgGuidList.Select(guid => _imagePreviewsMap[guid]));

            return imagePreviewList;
        }

        /// <summary>
        /// The map is keyed by ImageId alone, so the TestTypeId in each pair does not affect the
        /// lookup.
        /// </summary>
        private List<byte[]> GetOfficialImagePreviewListByIds((Guid /*TestTypeId*/, Guid /*ImageId*/)[] imgGuidList)
        {
            var imagePreviewList = new List<byte[]>();

            _imagePreviewsMap = ImagesService.GetOfficialSmallImages(imgGuidList);
            imagePreviewList.AddRange(imgGuidList.Select(pair => _imagePreviewsMap[pair.Item2]));

            return imagePreviewList;
        }

	    #endregion
	}
}
