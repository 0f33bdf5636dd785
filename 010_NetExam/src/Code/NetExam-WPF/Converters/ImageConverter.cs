/*
 * WPF binding converters that turn stored data into display values and back: image bytes and
 * bitmaps, student and ticket category lookups, ticket names for question lists, countdown text,
 * nullable integers, and XAML text with embedded image references as a FlowDocument. Several
 * converters read lookup lists and entity sets from DB.Database, so they depend on that data being
 * loaded before bindings evaluate. The FlowDocument converter's two directions are symmetric:
 * Convert swaps ImageGuid inlines for real Image controls, and ConvertBack swaps those Images back
 * to ImageGuid before saving XAML. A ProductEditionSelector dependency object keeps a static
 * instance that bindings can reach through Selector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace NetExam
{
    /// <summary>
    /// Maps raw image bytes to a bitmap for display and re-encodes an edited bitmap back to bytes.
    /// </summary>
    [ValueConversion(typeof(Byte[]), typeof(BitmapImage))]
    public class ImageConverter : IValueConverter
    {
        // from database - to control
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A null byte array shows the application's default image instead of an empty control;
            // any non-null value must be a Byte[] or the cast throws.
            if (value != null)
            {
                return ImageConverter.convertBytesToImage((Byte[])value);
            }
            else
            {
                return App.Current.DefaultImage;
            }
        }

        // из контэйнера в БД
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only BitmapImage values are re-encoded; any other value, including null, yields
            // null.
            if (value is BitmapImage)
            {
                var memoryStream = new MemoryStream();
                // The bitmap is always re-encoded as a single JPEG frame, whatever format it was
                // loaded from.
                var encoder = new JpegBitmapEncoder() { Frames = { BitmapFrame.Create((BitmapSource)(value as BitmapImage)) } };
                encoder.Save(memoryStream);
                return memoryStream.GetBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// StreamSource has to be set between BeginInit and EndInit so the image reads the bytes
        /// during initialization; null input gives null rather than the default image.
        /// </summary>
        public static BitmapImage convertBytesToImage(Byte[] bvalue)
        {
            if (bvalue != null)
            {
                var memoryStream = new MemoryStream(bvalue);
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = memoryStream;
                image.EndInit();
                return image;
            }
            return null;
        }
    }

    /// <summary>
    /// Turns a numeric category index into the matching entry of DB.Database.StudentCategories.
    /// </summary>
    [ValueConversion(typeof(Object), typeof(Visibility))]
    class StudentCategoriesConverter : IValueConverter
    {
        internal static string Convert(int cetegorytype)
        {
            // The index is used directly, so a value outside the list's range throws.
            return DB.Database.StudentCategories[cetegorytype];
        }

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is parsed from its text form, so a boxed int or a numeric string
            // both work; null or non-numeric text throws.
            int id = int.Parse(value.ToString());
            return (DB.Database.StudentCategories[id]);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }

    /// <summary>
    /// True when the bound Guid equals the DOPOG ticket category; ConvertBack maps the checkbox
    /// state back to that Guid or null.
    /// </summary>
    [ValueConversion(typeof(Object), typeof(Boolean))]
    class IsSpecialConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value counts as not DOPOG and gives false without casting.
            return (value == null) ? false : ((Guid)value == DB.Database.TicketCategories_DOPOG);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking clears the category to null; checking sets the DOPOG Guid.
            return ((bool)value == false) ? null : ((Guid?)DB.Database.TicketCategories_DOPOG);
        }

    }

    /// <summary>
    /// Chooses which student category list to show for a group id, then shortens DOPOG entries to a
    /// common base text.
    /// </summary>
    class StudentCategorySelectorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A null group id falls back to category A; otherwise the group's ticket category is
            // looked up through IsGroupNotSpecialConverter.static_convert.
            var dopog = (value != null) ? IsGroupNotSpecialConverter.static_convert((Guid)value) : DB.Database.e_ticketcategies.A;
            // Only a DOPOG group gets StudentCategories; null ids and every other group get
            // StudentCategories_.
            var sc = (value != null && dopog == DB.Database.e_ticketcategies.DOPOG) ?
                DB.Database.StudentCategories :
                DB.Database.StudentCategories_;

            //модификация для ДОПОГ
            string template = Common.Language.Instance.Get("StudentCategories.DOPOG_BASE", "Опасные грузы");

            // Up to two entries that start with the base text are overwritten with exactly that
            // text, so a suffix after it disappears; the second search starts just after the first
            // match. For entries "X", "T1", "T2" with base "T", the list becomes "X", "T", "T".
            int addi = sc.FindIndex(0, i => i.StartsWith(template));
            if (addi != -1)
            {
                sc[addi] = template;
                int addi2 = sc.FindIndex(addi+1, i => i.StartsWith(template));
                if (addi2 != -1)
                {
                    sc[addi2] = template;
                }
            }
            // The list returned is the same list object obtained from DB.Database, with the
            // changes written into it in place.
            return sc;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True when the group with the bound Guid is not in the DOPOG ticket category.
    /// </summary>
    [ValueConversion(typeof(Object), typeof(Boolean))]
    class IsGroupNotSpecialConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast to Guid without a null check, so a null group id throws.
            return !(static_convert((Guid)value) == DB.Database.e_ticketcategies.DOPOG);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Single throws when no group or more than one group has the given id, so the caller must
        /// pass an existing id.
        /// </summary>
        public static DB.Database.e_ticketcategies static_convert(Guid value)
        {
            var d = DB.Database.Entity.Groups.Where(gr => gr.id == value).Single().TicketCategories_id;

            // Every ticket category other than DOPOG collapses to A.
            if (d == DB.Database.TicketCategories_DOPOG)
                return DB.Database.e_ticketcategies.DOPOG;
            return DB.Database.e_ticketcategies.A;
        }
    }

    /// <summary>
    /// Builds a list of ticket names, one for every fifth question number starting at 1, for
    /// display next to a question list.
    /// </summary>
    class TicketNameConverter : IValueConverter
    {
        /// <summary>
        /// Static cache shared by all converter instances, keyed by question id, so each question's
        /// name is resolved from the database once as long as it is non-empty.
        /// </summary>
        private static readonly Dictionary<Guid, string> TicketNames = new Dictionary<Guid, string>();

        public Object Convert(Object value, Type targetType, Object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                var questions = value as System.Collections.ObjectModel.ObservableCollection<SharedNetExam.QuestionContract>;
                if (questions != null)
                {
                    // With parameter "Bonus" the loop always covers numbers up to 20, giving slots
                    // 1, 6, 11 and 16; otherwise the bound is the question count, so 12 questions
                    // give slots 1, 6 and 11.
                    var tickets_cnt = (parameter != null && string.Compare(parameter.ToString(), "Bonus", StringComparison.OrdinalIgnoreCase) == 0)
                        ? 20
                        : questions.Count();
                    var idx = 1;
                    var ret = new List<string>();
                    // A do-while runs at least once, so even an empty collection yields one empty
                    // entry.
                    do
                    {
                        // A missing question number keeps its slot as an empty string, so
                        // positions in the result stay aligned with question numbers.
                        if (!questions.Any(q => q.Num == idx))
                        {
                            ret.Add(string.Empty);
                        }
                        else
                        {
                            var questionId = questions.First(q => q.Num == idx).ID;
                            var ticketName = string.Empty;

                            // Empty cached names are treated as misses and resolved again, so a
                            // name that appears in the database later is picked up.
                            if (TicketNames.TryGetValue(questionId, out var cached) && !string.IsNullOrEmpty(cached))
                            {
                                ticketName = cached;
                            }
                            else
                            {
                                ticketName = ResolveTicketName(questionId);
                                TicketNames[questionId] = ticketName;
                            }

                            ret.Add(ticketName);
                        }
                        idx += 5;
                    } while (idx <= tickets_cnt);

                    return ret;
                }
            }
            // Non-collection or null values give four empty names, matching the four slots the
            // Bonus case produces.
            return new List<string> { "", "", "", "" };
        }

        /// <summary>
        /// The catalog lookup is tried first and always shortened; the entity query is the fallback
        /// when the catalog has no name.
        /// </summary>
        private static string ResolveTicketName(Guid questionId)
        {
            var ticketName = DB.Database.TryGetCatalogQuestionTicketName(questionId);
            if (!string.IsNullOrEmpty(ticketName))
            {
                return FormatTicketName(ticketName, false);
            }

            return ResolveSqlTicketName(questionId);
        }

        private static string ResolveSqlTicketName(Guid questionId)
        {
            // A question that is not found, or has no ticket, resolves to an empty name.
            var question = DB.Database.Entity.Questions.FirstOrDefault(q => q.id == questionId);
            if (question == null || question.Ticket == null)
            {
                return string.Empty;
            }

            var ticket = question.Ticket;
            // Tickets whose category has ordinalNum 3, 4 or 5 keep their full name; other
            // categories and tickets with no category are shortened.
            var shouldKeepFullName = ticket.TicketCategory != null &&
                                     (ticket.TicketCategory.ordinalNum == 3 ||
                                      ticket.TicketCategory.ordinalNum == 4 ||
                                      ticket.TicketCategory.ordinalNum == 5);

            if (string.IsNullOrEmpty(ticket.name))
            {
                return string.Empty;
            }

            return FormatTicketName(ticket.name, shouldKeepFullName);
        }

        private static string FormatTicketName(string ticketName, bool keepFullName)
        {
            if (string.IsNullOrEmpty(ticketName))
            {
                return string.Empty;
            }

            // Names of eight characters or fewer are returned unchanged even when shortening was
            // requested.
            if (keepFullName || ticketName.Length <= 8)
            {
                return ticketName;
            }

            // Keeps the first character and drops the next seven, so "X1234567Y9" becomes "XY9".
            return ticketName.Remove(1, 7);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Formats a remaining TimeSpan as exact or approximate text depending on the client testing
    /// status in the second bound value.
    /// </summary>
    class LessonTimeConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null time shows nothing, whatever the status.
            var time = (TimeSpan?)value[0];  //время
            if (!time.HasValue)
            {
                return string.Empty;
            }

            try
            {
                // If the second value is not a ClientTestiongStatus the cast throws and the catch
                // returns an empty string.
                var status = (SharedNetExam.ClientTestiongStatus)value[1];
                switch (status)
                {
                    case SharedNetExam.ClientTestiongStatus.TicketSelection:
                    case SharedNetExam.ClientTestiongStatus.QuestionsTime:
                        return GetExactTime(time.Value);

                    // During bonus time, only bindings with parameter "BonusTime" get the
                    // approximate text; others still see exact minutes and seconds.
                    case SharedNetExam.ClientTestiongStatus.BonusTime:
                        {
                            string strPatam = parameter?.ToString();

                            if (strPatam == "BonusTime")
                            {
                                return GetApproximateTime(time.Value);
                            }

                            return GetExactTime(time.Value);
                        }

                    // Every status not listed above gets approximate text.
                    default:
                        return GetApproximateTime(time.Value);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Время формата 10 мин. - вернет "10 мин.
        /// время меньше 1 минуты - вернет "Меньше минуты"
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        string GetApproximateTime(TimeSpan time)
        {
            // The checks run from smallest to largest, so the first matching band wins: 20 seconds
            // gives the under-30-seconds text, 0 or negative gives the time-is-up text.
            if (time.TotalSeconds <= 0) return Common.Language.Instance.Get("Converters.TimeIsUp", "Время истекло");
            if (time.TotalSeconds < 15) return Common.Language.Instance.Get("Converters.Time15", "Меньше 15 сек.");
            if (time.TotalSeconds < 30) return Common.Language.Instance.Get("Converters.Time30", "Меньше 30 сек.");
            if (time.TotalSeconds < 45) return Common.Language.Instance.Get("Converters.Time45", "Меньше 45 сек.");
            // Reached only at 45 seconds or more; for 50 seconds the Minutes component is 0, so
            // the under-one-minute text is shown.
            if (time.Minutes < 1) return Common.Language.Instance.Get("Converters.Time60", "Меньше 1 мин.");
            // Whole minutes are truncated: 125 seconds gives 2 followed by the minutes word.
            return string.Format("{0} {1}", (int)(time.TotalMinutes), Common.Language.Instance.Get("Converters.Min", "мин."));
        }

        /// <summary>
        /// Время формата 10 мин. 05 сек.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        string GetExactTime(TimeSpan time)
        {
            // Uses the Minutes and Seconds components with no padding; 12 minutes 30 seconds gives
            // "12" and "30" with the minute and second words between.
            return string.Format("{0} {1} {2} {3}",
                    time.Minutes,
                    Common.Language.Instance.Get("Converters.Min", "мин."),
                    time.Seconds,
                    Common.Language.Instance.Get("Converters.Sec", "сек."));
        }
    }

    /// <summary>
    /// Shows a nullable int as text, with null as an empty string, and parses text back to a
    /// nullable int.
    /// </summary>
    class NullableOfIntTostringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the bound value is neither null nor a boxed int.
            var value_of_int = (int?)value;

            if (!value_of_int.HasValue) return string.Empty;

            // A present value is returned as the boxed int itself, not a string; the binding turns
            // it into text.
            return value_of_int.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack((string)value);
        }

        public static int? ConvertBack(string value)
        {

            // Empty or null text clears the value; any other text goes through int.Parse, which
            // throws on non-numeric input.
            if (string.IsNullOrEmpty(value))
                return null;

            else
                return int.Parse(value);
        }
    }

    /// <summary>
    /// Turns stored XAML text into a FlowDocument with real images, and turns an edited document
    /// back into XAML with image references.
    /// </summary>
    public class StringToFlowDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                try
                {
                    // If the text does not parse, or parses to something other than a
                    // FlowDocument, the null result makes the loop throw and the catch supplies
                    // the fallback document.
                    var mydoc = System.Windows.Markup.XamlReader.Parse((string)value) as FlowDocument;
                    // Only top-level paragraphs are scanned, so ImageGuid inlines nested in
                    // sections, lists or tables are left as they are.
                    for (int i = 0; i < mydoc.Blocks.Count; i++)
                    {
                        var block = mydoc.Blocks.ElementAt(i);
                        if (block is Paragraph)
                        {
                            var p = block as Paragraph;
                            for (int j = 0; j < p.Inlines.Count; j++)
                            {
                                var item = p.Inlines.ElementAt(j);
                                if (item is NetExam.DocFlowExtensions.ImageGuid)
                                {
                                    // ReplaceInline inserts one container and removes the
                                    // ImageGuid, so the inline count is unchanged and index j
                                    // moves on to the next original inline.
                                    ReplaceInline(p.Inlines, item as NetExam.DocFlowExtensions.ImageGuid);
                                }
                            }
                        }
                    }
                    return mydoc;
                }
                catch (Exception)
                {
                    try
                    {
                        // The fallback is the "errorFlowDocument" resource from the application;
                        // if reading it throws, a message box is shown and null is returned.
                        return ((App.Current as NetExam.App)).Resources["errorFlowDocument"] as FlowDocument;
                    }
                    catch (Exception)
                    {
                        NetExam.Forms.MsgWindow.Show
                            ("Не удалось отобразить документ", "", Forms.MsgWindowType.Informaton);
                        return null;
                    }
                }
            }
            else
                return null;
        }


        /// <summary>
        /// Images are swapped for ImageGuid markers before saving so the stored XAML carries an id
        /// and size instead of image data.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is FlowDocument == false || value == null) return null;
            FlowDocument flow = value as FlowDocument;
            ReplaceFCE(flow);
            return System.Windows.Markup.XamlWriter.Save(flow);
        }

        #region InlineUIContainer IMPLEMENTATION
        //itearates on paragraphs(maybe not only) and replaces 
        //InlineUIContainer including image with ImageGuid(it saves width and height of picture and reduces size of record)
        private void ReplaceFCE(FrameworkContentElement fce)
        {
            // Paragraphs are the only place images are replaced; every other content element is
            // only searched for children.
            if (fce is Paragraph)
            {
                var headP_ = fce as Paragraph;
                if (headP_.Inlines.Count > 0)
                {
                    for (int i = 0; i < headP_.Inlines.Count; i++)
                    {
                        var targetInline = headP_.Inlines.ElementAt(i);
                        if (targetInline is InlineUIContainer && (targetInline as InlineUIContainer).Child is Image)
                        {
                            //обычно, headP_.Inlines.Count >= 1, значит,без проблем 
                            //конвертим и вставляем
                            Image img = (targetInline as InlineUIContainer).Child as Image;
                            // Only an image whose Tag holds a Guid gets a replacement marker,
                            // recording its id and its rendered width and height.
                            if (img.Tag is Guid)
                            {
                                headP_.Inlines.InsertAfter(targetInline, new NetExam.DocFlowExtensions.ImageGuid
                                {
                                    Id = ((Guid)img.Tag).ToString(),
                                    Width = img.ActualWidth,
                                    Height = img.ActualHeight
                                });

                            }


                            //удалим исходный inline
                            headP_.Inlines.Remove(targetInline);

                        }

                    }
                }
                else return;
            }
            else
            {
                // The children are copied to a list before recursing, so changes made to inline
                // collections further down do not disturb this enumeration.
                var childList_ = System.Windows.LogicalTreeHelper.GetChildren(fce).OfType<object>().ToList();
                var count_ = childList_.Count;
                for (int i = 0; i < count_; i++)
                {
                    var node = childList_.ElementAt(i);
                    if (node is FrameworkContentElement)
                    {
                        ReplaceFCE(node as FrameworkContentElement);
                    }
                }
            }

        }

        /// <summary>
        /// Builds an Image of the stored size, loads its pixels from the Images table by the
        /// marker's Guid, and puts it where the marker was.
        /// </summary>
        private void ReplaceInline(InlineCollection coll, NetExam.DocFlowExtensions.ImageGuid ig)
        {
            Image img = new Image();
            img.Width = ig.Width;
            img.Height = ig.Height;
            DataAccess.DB.Entities.Image get_img;
            // SingleOrDefault gives null when no row matches, leaving the image sized but without
            // a source; more than one matching row throws.
            get_img = DB.Database.Entity.Images.SingleOrDefault(dbimg => dbimg.id == ig.Guid);

            if (get_img != null)
            {
                img.Source = NetExam.DocFlowExtensions.Utils.ByteArrayToBitmapSource(get_img.bigImage);
            }


            // Tagging the image with its Guid lets ReplaceFCE turn it back into a marker on save.
            img.Tag = ig.Guid;
            coll.InsertAfter(ig, new InlineUIContainer() { Child = img });
            coll.Remove(ig);
        }

        #endregion InlineUIContainer IMPLEMENTATION
    }

    public class ManyElementVisibilityToBoolConverter : IMultiValueConverter
    {
        //преобразовывает много Visibility элементов в одно Boolean значение.
        //без параметра или с параметром "false" возвращает true, только если все значения Visible
        //с параметром "true" возвращает обратное значение
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a Visibility makes the converter return false, whatever the
            // parameter.
            bool isok = true;
            foreach (var item in values)
            {
                if (!(item is Visibility))
                {
                    isok = false;
                }
            }

            bool? isloop_t = null;

            if (parameter != null && parameter is string)
            {
                string p = (string)(parameter);
                isloop_t = (string.Compare(p, "true", true) == 0) ? true : false;
            }

            if (isok == true)
            {
                // result is true when at least one element is not visible; with no parameter,
                // Visible and Collapsed give false, while parameter "true" gives true.
                var result = values.Any(v => ((Visibility)v) != Visibility.Visible);
                return (isloop_t.HasValue) ? (isloop_t.Value) ? result : !result : !result;
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Dependency object exposing the product edition, always Dopog after construction, for
    /// bindings through the static Selector.
    /// </summary>
    public class ProductEditionSelector : DependencyObject
    {
        public ProductEditionSelector()
        {
            Edition = ProductEdition.Dopog;
            // Every construction replaces the static instance, so Selector returns the most
            // recently created object.
            _instance = this;
        }

        public static readonly DependencyProperty EditionProperty = DependencyProperty.Register("Edition", typeof(ProductEdition), typeof(ProductEditionSelector));

        public ProductEdition Edition
        {
            get { return (ProductEdition)this.GetValue(EditionProperty); }
            // The setter is private, so within this class the edition is set only by the
            // constructor.
            private set { SetValue(EditionProperty, value); }
        }

        private static ProductEditionSelector _instance;

        /// <summary>
        /// Creates an instance on first access when none has been constructed yet.
        /// </summary>
        public static ProductEditionSelector Selector
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProductEditionSelector();
                }
                return _instance;
            }
        }

    }
}
