/*
 * Shows one help screen as a slideshow. The constructor picks a fixed slide list from the
 * ShowHelpDlg value, builds one dot per slide, shows the first slide, and then sets and saves that
 * screen's flag in the application settings. The window is its own DataContext, so the font size
 * and the first/last flags drive the XAML, while the image and text panels are rebound to the
 * current Slide on every change. Reading currentSlideIndex recomputes IsFirstSlide and
 * IsLastSlide, so the arrow buttons' enabled state follows the slide last shown through ShowSlide.
 * The previous and next handlers move by one within bounds, and the close button and Escape close
 * the window.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Runtime.CompilerServices;
using Belvenix.Utils;
using Belvenix.Properties;

namespace Belvenix.Windows
{
    public partial class ModalHelp : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Slides of the current screen in display order. LoadSlides assigns it once and every
        /// other member reads it by index, so its Count bounds currentSlideIndex.
        /// </summary>
        private List<Slide> _slides;
        /// <summary>
        /// Backing value of currentSlideIndex; it starts at 0, so the first slide shows when the
        /// window opens.
        /// </summary>
        private int _currentSlideIndex = 0;
        /// <summary>
        /// Backing fields for IsLastSlide and IsFirstSlide. Assigning them directly skips the
        /// change notification, so the bound arrow buttons would keep their old state.
        /// </summary>
        public bool _isLastSlide, _isFirstSlide;
        /// <summary>
        /// The getter does more than return the index: each read compares it with 0 and with the
        /// last position and writes IsFirstSlide and IsLastSlide, each of which raises
        /// PropertyChanged. The setter only stores the value, so the flags lag until the next read;
        /// ShowSlide and UpdateDots read it right after every change. Example with 8 slides at
        /// index 6: NextSlide_Click reads 6 (IsLastSlide false), stores 7, then ShowSlide reads 7
        /// and sets IsLastSlide true, which disables NextBtn through its DataTrigger.
        /// </summary>
        public int currentSlideIndex
        {
            get
            {
                if (_currentSlideIndex == 0) IsFirstSlide = true;
                else IsFirstSlide = false;
                // With a single slide both tests hold, so both flags become true and both arrows
                // are disabled.
                if (_currentSlideIndex == _slides.Count - 1) IsLastSlide = true;
                else IsLastSlide = false;
                return _currentSlideIndex;
            }
            set
            {
                // No range check here; the click handlers test the bounds before they change the
                // index.
                _currentSlideIndex = value;
            }
        }
        /// <summary>
        /// NextBtn's DataTrigger disables the button while this is true. It is raised on every read
        /// of currentSlideIndex, even when the value has not changed.
        /// </summary>
        public bool IsLastSlide
        {
            get { return _isLastSlide; }
            set
            {
                _isLastSlide = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// PrevBtn's DataTrigger disables that button while this is true, which is the case on the
        /// first slide.
        /// </summary>
        public bool IsFirstSlide
        {
            get { return _isFirstSlide; }
            set
            {
                _isFirstSlide = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// One ellipse per slide, in the same order as _slides and as DotPanel's children, so index
        /// i in each refers to the same slide.
        /// </summary>
        private List<Ellipse> _dots;
        /// <summary>
        /// Raised by OnPropertyChanged; the bindings that use the window as their DataContext
        /// listen to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Read once, when the window is constructed, from BelvenixAddin.GetRootFontSize. The
        /// window's FontSize binds to RootFontSize, so all the slide text follows it.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        public double RootFontSize
        {
            get { return _rootFontSize; }
            set
            {
                _rootFontSize = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself without passing a string.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string v = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }
        /// <summary>
        /// The order of these calls matters. InitializeComponent creates the named elements used
        /// below, and LoadSlides must fill _slides before CreateDots counts them. ShowSlide reads
        /// currentSlideIndex, which sets the first/last flags before the window appears.
        /// UpdateSetting runs last, so the screen is recorded as soon as the window is built,
        /// whether or not the user pages through it.
        /// </summary>
        public ModalHelp(ShowHelpDlg nDlg)
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach RootFontSize, IsFirstSlide and IsLastSlide;
            // ShowSlide later points the image and text panels at a single Slide.
            this.DataContext = this;
            LoadSlides(nDlg);
            CreateDots();
            ShowSlide(currentSlideIndex);
            UpdateSetting(nDlg);
        }

        /// <summary>
        /// Chooses the slide list for the requested screen. Each entry pairs a resource image path
        /// with a title and a description. The position in the list, not the number in the image
        /// file name, sets the display order.
        /// </summary>
        private void LoadSlides(ShowHelpDlg nDlg)
        {
            switch (nDlg)
            {
                // Eight slides.
                case ShowHelpDlg.Ribbon:
                    _slides = new List<Slide>
                    {
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_1.png"
                                  , Title = "اجرا"
                                  , Description = "برای اجرای افزونهٔ پاک‌نویس دکمهٔ اجرا را بزنید. درصورتی‌که قبلاً وارد حساب کاربری نشده باشید این دکمه شما را به پنل ورود هدایت می‌کند. برای اجرای پاک‌نویس روی سندهای دیگر، لازم است این دکمه برای هرکدام جداگانه فشرده شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_2.png"
                                  , Title = "توقف"
                                  , Description = "برای متوقف‌کردن اجرای پاک‌نویس روی سند جاری، این دکمه را بزنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_3.png"
                                  , Title = "اصلاح اولیه"
                                  , Description = "در این صفحه تمامی خطاهای متعارف موجود در متن شناسایی شده و به‌صورت یکجا اصلاح می‌شوند. شما می‌توانید در صورت تمایل با غیرفعال‌کردن هر گزینه، خطاهای مرتبط را از فهرست اصلاح خارج کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_4.png"
                                  , Title = "دامنهٔ خطایابی"
                                  , Description = "با فعال/غیرفعال‌کردن هریک از این گزینه‌ها، می‌توانید دامنهٔ خطایابی پاک‌نویس را تعیین کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_5.png"
                                  , Title = "نادیده‌گرفته‌ها"
                                  , Description = "در این صفحه واژه‌ها، نویسه‌ها، نشانه‌ها و... که در فرایند اصلاح نادیده گرفته‌اید نمایش داده می‌شوند. این موارد در هنگام خطایابی متن، صحیح در نظر گرفته می‌شوند." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_6.png"
                                  , Title = "تنظیمات"
                                  , Description = "در این صفحه شما می‌توانید گزینه‌های خطایابی را تنظیم کنید. این تنظیمات برای هر سند به طور جداگانه قابل‌انجام است." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_7.png"
                                  , Title = "ارسال پیام"
                                  , Description = "برای ثبت پیشنهادها، پرسش‌ها و ایده‌های نوین خود، از این گزینه استفاده کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Ribbon_8.png"
                                  , Title = "خروج از حساب کاربری"
                                  , Description = "در صورت استفادهٔ مشترک از یک رایانه، برای محافظت از اطلاعات خود (نادیده‌گرفته‌ها، تنظیمات و...) این دکمه را بزنید. با این کار تمام سندهای باز شما به حالت خروج از پاک‌نویس درمی‌آیند." },
                    };
                    break;
                // Nine slides. The image files are not in numeric order here: image 6 is shown
                // fourth, before images 4 and 5.
                case ShowHelpDlg.ErrorDetection:
                    _slides = new List<Slide>
                    {
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_1.png"
                                  , Title = "فهرست خطاها"
                                  , Description = "با کلیک روی هر خطا، می‌توانید آن را بررسی و اصلاح کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_2.png"
                                  , Title = "تعداد خطاها"
                                  , Description = "تعداد کل خطاهای شناسایی‌شده در متن را نمایش می‌دهد." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_3.png"
                                  , Title = "خطایابی مجدد"
                                  , Description = "اگر در فرایند خطایابی مشکلی ایجاد شد، با انتخاب این گزینه فهرست خطاها پاک می‌شود و متن دوباره خطایابی خواهد شد." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_6.png"
                                  , Title = "حذف از فهرست"
                                  , Description = "اگر عبارت را صحیح می‌دانید یا پیشنهاد پاک‌نویس برایتان مناسب نیست، با انتخاب این گزینه فقط همان مورد از فهرست خطاها حذف می‌شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_4.png"
                                  , Title = "نمایش موارد حذف شده از فهرست"
                                  , Description = "با فعال‌کردن این گزینه، خطاهایی که با دکمهٔ «X» از فهرست حذف کرده‌اید دوباره نمایش داده می‌شوند. با انتخاب دکمهٔ بازگردانی می‌توانید عمل «حذف از فهرست» را لغو کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_5.png"
                                  , Title = "نادیده‌ بگیر"
                                  , Description = "اگر عبارت یا خطایی که پاک‌نویس شناسایی کرده، از نظر شما صحیح است، می‌توانید آن را نادیده بگیرید. موارد مشابه نیز بر اساس انتخاب شما نادیده گرفته خواهند شد. می‌توانید مشخص کنید که این نادیده‌گرفتن فقط در سند فعلی یا در همهٔ اسناد اعمال شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_7.png"
                                  , Title = "پیشنهاد پاک‌نویس"
                                  , Description = "با بازکردن هر خطا، پیشنهادهای اصلاحی پاک‌نویس نمایش داده می‌شود. می‌توانید پیشنهاد موردنظر خود را انتخاب کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_8.png"
                                  , Title = "پیشنهاد شما"
                                  , Description = "اگر شکل صحیح کلمه در پیشنهادهای پاک‌نویس وجود ندارد، می‌توانید شکل صحیح یا پیشنهاد جایگزین خود را وارد کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Detect_9.png"
                                  , Title = "اصلاح همهٔ موارد"
                                  , Description = "اگر یک خطا چند بار در متن تکرار شده باشد، این گزینه نمایش داده می‌شود. با فعال‌کردن آن، همهٔ موارد مشابه به‌طور هم‌زمان اصلاح می‌شوند. در صورت غیرفعال‌بودن، فقط همان موردی که باز کرده‌اید اصلاح خواهد شد." },
                    };
                    break;
                // Five slides.
                case ShowHelpDlg.PrimaryCorrection:
                    _slides = new List<Slide>
                    {
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Overal_1.png"
                                  , Title = "اصلاح اولیه"
                                  , Description = "در این صفحه تمامی خطاهای متعارف موجود در متن شناسایی شده و به‌صورت یکجا اصلاح می‌شوند. شما می‌توانید در صورت تمایل با غیرفعال‌کردن هر گزینه، خطاهای مرتبط را از فهرست اصلاح خارج کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Overal_2.png"
                                  , Title = "دسته‌بندی خطاها"
                                  , Description = "انواع خطاهای متعارف در چهار گروه دسته‌بندی شده‌اند و تعداد خطاهای متن در هر دسته در کنار آن نمایش‌ داده ‌شده است." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Overal_3.png"
                                  , Title = "تعداد موارد اصلاحی"
                                  , Description = "در این قسمت تعداد کل خطاهای قابل‌اصلاح به همراه گزینه‌های انتخاب‌شده نمایش داده می‌شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Overal_4.png"
                                  , Title = "اصلاح"
                                  , Description = " با فشردن این دکمه، فرایند اصلاح خطاها شروع می‌شود. تا پایان این عملیات شما امکان دسترسی به متن ندارید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Overal_5.png"
                                  , Title = "بازگشت"
                                  , Description = "برای بازگشت به صفحهٔ فهرست خطاها این دکمه را بزنید." },
                    };
                    break;
                // Five slides. No image numbered 4 is used, so the fourth slide shows image 5.
                case ShowHelpDlg.Ignore:
                    _slides = new List<Slide>
                    {
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Dic_1.png"
                                  , Title = "نادیده‌گرفته‌ها"
                                  , Description = "در این صفحه تمامی موارد نادیده‌گرفته‌شده در فرایند اصلاح، در قالب دو فهرست «واژه‌ها» و «قواعد نگارشی» در دسترس شماست. این موارد در هنگام خطایابی متن، صحیح در نظر گرفته می‌شوند." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Dic_2.png"
                                  , Title = "واژه‌ها"
                                  , Description = "این فهرست شامل خطاهای نادیده‌گرفته‌شدهٔ املایی و مصوب فرهنگستان است." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Dic_3.png"
                                  , Title = "قواعد نگارشی"
                                  , Description = "در این فهرست خطاهای نادیده گرفته شدهٔ نویسه‌ای، نشانه‌گذاری و ویرایشی قابل مشاهده هستند." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Dic_5.png"
                                  , Title = "دامنهٔ عملکرد"
                                  , Description = "واژه‌ها می‌توانند در دو دامنهٔ «در این سند» و «در همهٔ اسناد» نادیده گرفته شوند. «در همهٔ اسناد» به این معنی است که واژهٔ مورد نظر در فهرست «واژه‌ها» در تمامی اسناد مشاهده خواهد شد. دامنهٔ نادیده‌گیری فهرست قواعد نگارشی فقط همین سند می‌باشد. " },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Dic_6.png"
                                  , Title = "بازگشت"
                                  , Description = "برای بازگشت به صفحهٔ فهرست خطاها این دکمه را بزنید." }
                    };
                    break;
                // Eleven slides.
                case ShowHelpDlg.Setting:
                    _slides = new List<Slide>
                    {
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_1.png"
                                  , Title = "تنظیمات"
                                  , Description = "در این صفحه می‌توانید تنظیمات مربوط به خطایابی و اصلاح خطاها را مدیریت کنید. این تنظیمات در دو بخش عمومی و اختصاصی دسته‌بندی شده‌اند." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_2.png"
                                  , Title = "عمومی"
                                  , Description = ".تنظیمات این بخش در تمامی اسناد اعمال می‌شود" },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_3.png"
                                  , Title = "اصلاح «ه ی»"
                                  , Description = "در این قسمت می‌توانید شیوهٔ اصلاح عبارت ترکیبی «ه ی» را به یکی از دو حالت «هٔ» یا «ه‌ی» انتخاب کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_4.png"
                                  , Title = "نادیده‌گیری تک حرف"
                                  , Description = "با فعال‌کردن این گزینه، اگر در متن حرفی به‌تنهایی تایپ شده باشد، خطا در نظر گرفته نمی‌شود. به‌عنوان‌مثال گاهی برای دسته‌بندی، از حروف الف، ب، پ، … به‌تنهایی استفاده می‌شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_5.png"
                                  , Title = "پیشنهاد واژهٔ مصوب برای کلمات انگلیسی"
                                  , Description = "با فعال‌کردن این گزینه، اگر در متن شما کلمه‌ای انگلیسی (با الفبای انگلیسی) وجود داشته باشد که فرهنگستان برای آن معادلی دارد، به شما پیشنهاد داده می‌شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_6.png"
                                  , Title = "فعال‌کردن اصلاح همهٔ موارد"
                                  , Description = "با فعال‌کردن این گزینه، هنگام اصلاح خطاهایی که بیش از یک‌بار در متن تکرار شده‌اند، گزینهٔ «اصلاح همهٔ موارد» به‌صورت پیش‌فرض انتخاب می‌شود و نیازی به انتخاب دستی آن نخواهد بود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_7.png"
                                  , Title = "اختصاصی"
                                  , Description = "تنظیمات این بخش برای هر سند به طور جداگانه قابل‌انجام است." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_8.png"
                                  , Title = "ذخیره‌ کردن فهرست خطاها"
                                  , Description = "با فعال‌کردن این گزینه، فهرست خطاهای شناسایی شده هنگام بستن سند ذخیره می‌شود. در این صورت، هنگام بازکردن دوبارهٔ سند نیازی به خطایابی مجدد نخواهد بود. توجه داشته باید که ذخیرهٔ فهرست خطاها باعث افزایش حجم فایل Word می‌شود." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_9.png"
                                  , Title = "عدم خطایابی فونت"
                                  , Description = "درصورتی‌که می‌خواهید بخشی از متن خطایابی نشود، می‌توانید فونت مشخصی را برای آن بخش در نظر بگیرید و نام آن فونت را در این قسمت اضافه کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_10.png"
                                  , Title = "عدم خطایابی استایل"
                                  , Description = "اگر می‌خواهید بخشی از متن با یک استایل مشخص خطایابی نشود، می‌توانید آن استایل را در این قسمت اضافه کنید." },
                        new Slide { ImagePath = "/Belvenix;component/Assets/Images/Help_Setting_11.png"
                                  , Title = "بازگشت"
                                  , Description = "برای بازگشت به صفحهٔ فهرست خطاها این دکمه را بزنید." },
                    };
                    break;
            }
        }

        /// <summary>
        /// Points only the image and the text panel at the chosen Slide and leaves the rest of the
        /// window bound to itself. index must lie within 0..Count-1, or the list indexer throws.
        /// UpdateDots then recolors the indicators and, by reading currentSlideIndex, refreshes the
        /// arrow flags.
        /// </summary>
        private void ShowSlide(int index)
        {
            SlideImage.DataContext = _slides[index];
            SlideText.DataContext = _slides[index];
            UpdateDots();
        }
        /// <summary>
        /// Adds one 4×4 ellipse per slide to DotPanel, each starting gray. The UpdateDots call at
        /// the end replaces those fills, so the current slide is marked from the start.
        /// </summary>
        private void CreateDots()
        {
            _dots = new List<Ellipse>();
            for (int i = 0; i < _slides.Count; i++)
            {
                var dot = new Ellipse
                {
                    Width = 4,
                    Height = 4,
                    Fill = Brushes.Gray,
                    Margin = new Thickness(3)
                };
                DotPanel.Children.Add(dot);
                _dots.Add(dot);
            }

            UpdateDots();
        }
        /// <summary>
        /// Gives the dot at currentSlideIndex the first color string and every other dot the
        /// second. A new brush is parsed from the string for each dot on every call. Any exception
        /// inside the loop is swallowed, and the remaining dots keep their previous fill.
        /// </summary>
        private void UpdateDots()
        {
            try
            {
                for (int i = 0; i < _dots.Count; i++)
                {
                    // Reads the currentSlideIndex getter on each pass, so the first/last flags are
                    // rewritten once per dot.
                    if (i == currentSlideIndex)
                    {
                        _dots[i].Fill = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#0c8191"));
                    }
                    else
                    {
                        _dots[i].Fill = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#b2dfe4"));
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Sets the settings flag for the screen being shown to true and calls Save, so the value
        /// persists in the user settings beyond this session. The other screens' flags are left as
        /// they were.
        /// </summary>
        private void UpdateSetting(ShowHelpDlg type)
        {
            switch (type)
            {
                case ShowHelpDlg.Setting:
                    Belvenix.Properties.Settings.Default.ShowSettingHelp = true;
                    break;
                case ShowHelpDlg.PrimaryCorrection:
                    Belvenix.Properties.Settings.Default.ShowCorrectionHelp = true;
                    break;
                case ShowHelpDlg.Ignore:
                    Belvenix.Properties.Settings.Default.ShowIgnoreHelp = true;
                    break;
                case ShowHelpDlg.ErrorDetection:
                    Belvenix.Properties.Settings.Default.ShowErrorDetectionHelp = true;
                    break;
                case ShowHelpDlg.Ribbon:
                    Belvenix.Properties.Settings.Default.ShowRibbonHelp = true;
                    break;
            }
            // Runs even when no case matched, and then writes the settings unchanged.
            Belvenix.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Does nothing on the first slide. currentSlideIndex-- goes through the getter and then
        /// the setter, so the flags are first computed for the old index; the ShowSlide call then
        /// reads the new one.
        /// </summary>
        private void PreviousSlide_Click(object sender, RoutedEventArgs e)
        {
            if (currentSlideIndex > 0)
            {
                currentSlideIndex--;
                ShowSlide(currentSlideIndex);
            }
        }
        /// <summary>
        /// Stops at the last slide (Count - 1), where the button is also disabled through
        /// IsLastSlide.
        /// </summary>
        private void NextSlide_Click(object sender, RoutedEventArgs e)
        {
            if (currentSlideIndex < _slides.Count - 1)
            {
                currentSlideIndex++;
                ShowSlide(currentSlideIndex);
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Escape closes the window just as the close button does; other keys are ignored.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
    }
    /// <summary>
    /// Plain data for one slide; the XAML of the image and text panels binds to its three
    /// properties. ImagePath holds a pack URI string that the binding converts into the Image
    /// source.
    /// </summary>
    public class Slide
    {
        public string ImagePath { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }



}
