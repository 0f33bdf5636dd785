/*
 * Serializable Catel model of a student: identity, name parts, group link, identity-document
 * details, category, card number, job place and archive flag. Name is derived: change callbacks on
 * LastName, FirstName and MidName each rebuild it as the three parts joined by single spaces.
 * Birthday's callback only logs the new value. The other properties are stored as given, with no
 * callbacks or validation.
 */
using System;
using System.Runtime.Serialization;
using Catel.Data;
using NLog;

namespace Dorleria.NetExam.Models
{
    [Serializable]
    public class StudentModel : ModelBase
    {
        /// <summary>
        /// One static logger shared by all instances; in this class only the Birthday callback
        /// writes to it.
        /// </summary>
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public StudentModel()
        {
        }

        /// <summary>
        /// Serialization constructor that hands the stored data to the Catel base so a saved
        /// instance can be rebuilt.
        /// </summary>
        protected StudentModel(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static readonly PropertyData IdProperty = RegisterProperty(nameof(Id), typeof(Guid));

        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// The name parts default to an empty string, not null. If LastName is set to "Lee" while
        /// the other parts are still "", the callback builds Name as "Lee" followed by two trailing
        /// spaces.
        /// </summary>
        public static readonly PropertyData LastNameProperty = RegisterProperty(nameof(LastName), typeof(string), "", (sender, args) =>
        {
            var model = sender as StudentModel;
            if (model == null) return;
            model.Name = model.LastName + " " + model.FirstName + " " + model.MidName;
        });

        public string LastName
        {
            get { return GetValue<string>(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        /// <summary>
        /// Each of the three callbacks recomputes Name from all parts, so the final Name does not
        /// depend on the order in which the parts are set.
        /// </summary>
        public static readonly PropertyData FirstNameProperty = RegisterProperty(nameof(FirstName), typeof(string), "", (sender, args) =>
        {
            var model = sender as StudentModel;
            if (model == null) return;
            model.Name = model.LastName + " " + model.FirstName + " " + model.MidName;
        });

        public string FirstName
        {
            get { return GetValue<string>(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        /// <summary>
        /// Name has no callback and stays null until a name part changes. A value set directly is
        /// overwritten by the next change to any name part.
        /// </summary>
        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));

        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData MidNameProperty = RegisterProperty(nameof(MidName), typeof(string), "", (sender, args) =>
        {
            var model = sender as StudentModel;
            if (model == null) return;
            model.Name = model.LastName + " " + model.FirstName + " " + model.MidName;
        });

        public string MidName
        {
            get { return GetValue<string>(MidNameProperty); }
            set { SetValue(MidNameProperty, value); }
        }

        /// <summary>
        /// A Guid with no registered default, so a student not yet linked to a group carries
        /// Guid.Empty.
        /// </summary>
        public static readonly PropertyData GroupIdProperty = RegisterProperty(nameof(GroupId), typeof(Guid));

        public Guid GroupId
        {
            get { return GetValue<Guid>(GroupIdProperty); }
            set { SetValue(GroupIdProperty, value); }
        }

        public static readonly PropertyData CodeProperty = RegisterProperty(nameof(Code), typeof(int));

        public int Code
        {
            get { return GetValue<int>(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        /// <summary>
        /// Registered under nameof(Birthday), so the Catel property name is Birthday even though
        /// the field is named BirtdayProperty. Its callback does nothing but write the new value at
        /// Debug level.
        /// </summary>
        public static readonly PropertyData BirtdayProperty = RegisterProperty(nameof(Birthday), typeof(DateTime?), null, (sender, args) =>
        {
            var model = sender as StudentModel;
            if (model == null) return;
            Logger.Debug($"Birthday = {args.NewValue}");
        });

        public DateTime? Birthday
        {
            get { return GetValue<DateTime?>(BirtdayProperty); }
            set { SetValue(BirtdayProperty, value); }
        }

        public static readonly PropertyData DocSerialProperty = RegisterProperty(nameof(DocSerial), typeof(string));

        public string DocSerial
        {
            get { return GetValue<string>(DocSerialProperty); }
            set { SetValue(DocSerialProperty, value); }
        }

        public static readonly PropertyData DocNumberProperty = RegisterProperty(nameof(DocNumber), typeof(string));

        public string DocNumber
        {
            get { return GetValue<string>(DocNumberProperty); }
            set { SetValue(DocNumberProperty, value); }
        }

        /// <summary>
        /// Nullable, so a missing document date stays null rather than DateTime.MinValue.
        /// </summary>
        public static readonly PropertyData DocDtProperty = RegisterProperty(nameof(DocDt), typeof(DateTime?));

        public DateTime? DocDt
        {
            get { return GetValue<DateTime?>(DocDtProperty); }
            set { SetValue(DocDtProperty, value); }
        }

        public static readonly PropertyData DocOrgProperty = RegisterProperty(nameof(DocOrg), typeof(string));

        public string DocOrg
        {
            get { return GetValue<string>(DocOrgProperty); }
            set { SetValue(DocOrgProperty, value); }
        }

        public static readonly PropertyData CategoryTypeProperty = RegisterProperty(nameof(CategoryType), typeof(int));

        public int CategoryType
        {
            get { return GetValue<int>(CategoryTypeProperty); }
            set { SetValue(CategoryTypeProperty, value); }
        }

        public static readonly PropertyData CardNumberProperty = RegisterProperty(nameof(CardNumber), typeof(string));

        public string CardNumber
        {
            get { return GetValue<string>(CardNumberProperty); }
            set { SetValue(CardNumberProperty, value); }
        }

        public static readonly PropertyData IsArchiveProperty = RegisterProperty(nameof(IsArchive), typeof(bool));

        public bool IsArchive
        {
            get { return GetValue<bool>(IsArchiveProperty); }
            set { SetValue(IsArchiveProperty, value); }
        }

        public static readonly PropertyData JobPlaceProperty = RegisterProperty(nameof(JobPlace), typeof(string));

        public string JobPlace
        {
            get { return GetValue<string>(JobPlaceProperty); }
            set { SetValue(JobPlaceProperty, value); }
        }
    }
}
