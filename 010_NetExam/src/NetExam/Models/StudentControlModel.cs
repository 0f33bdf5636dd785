/*
 * Keeps StudentCollection in step with the active students of the current group and routes edits
 * of single students to the student service. Construction stores the services, fixes the group id,
 * loads the list through UpdateCollection and then subscribes weakly to the service's
 * CollectionChanged event. That event's add, remove and other actions become AddStudents,
 * RemoveStudents or a full reload. Entities and models are converted both ways with the static
 * AutoMapper Mapper, and the write methods call the service and then SaveChanges without touching
 * StudentCollection themselves.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.Serialization;

    using AutoMapper;

    using Catel;
    using Catel.Collections;
    using Catel.Data;
    using Catel.IoC;
    using Catel.Services;

    using Dorleria.NetExam.Service;
    using Dorleria.NetExam.ViewModels;

    using Dorleria.NetExam.DB.Entities;

    using NLog;

    [Serializable]
    public class StudentControlModel : ModelBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The default-value factory runs per instance, so each model outside design mode gets its
        /// own empty collection; in design mode the default is null.
        /// </summary>
        public static readonly PropertyData StudentCollectionProperty = RegisterProperty(
            nameof(StudentCollection),
            typeof(FastObservableCollection<StudentModel>),
            () =>
            {
                if (CatelEnvironment.IsInDesignMode)
                {
                    return null;
                }

                return new FastObservableCollection<StudentModel>();
            });

        private IStudentService _studentService;

        private IGroupService _groupService;

        private IUIVisualizerService _visualizerService;

        /// <summary>
        /// Null means no group: UpdateCollection then clears the list, and AddStudents and
        /// RemoveStudents do nothing.
        /// </summary>
        private Guid? _currentGroupId;

        /// <summary>
        /// Static counter shared by all instances; each construction takes the next number as
        /// _instanceId, which appears only in log messages.
        /// </summary>
        private static int _instanceCount = 0;

        private int _instanceId;

        /// <summary>
        /// Leaves all three services and the group id unset and only assigns an instance number.
        /// </summary>
        protected StudentControlModel()
        {
            Logger.Debug($"{this._instanceId}:StudentControlModel()");
            this._instanceId = _instanceCount++;
        }

        /// <summary>
        /// The group is read from the group service once, at construction; later group changes are
        /// picked up through OnGroupChanged.
        /// </summary>
        public StudentControlModel(IStudentService studentService, IGroupService groupService, IUIVisualizerService visualizerService)
        {
            Logger.Debug($"{this._instanceId}:StudentControlModel(IStudentService, IGroupService, IUIVisualizerService)");
            this.InitializeConstructor(groupService.GetCurrentGroupId(), groupService, studentService, visualizerService);
        }

        /// <summary>
        /// Uses the given group instead of asking the group service, but keeps that service for
        /// OnGroupChanged.
        /// </summary>
        public StudentControlModel(Guid currentGroup, IStudentService studentService, IGroupService groupService, IUIVisualizerService visualizerService)
        {
            Logger.Debug($"{this._instanceId}:StudentControlModel(Guid, IStudentService, IGroupService)");
            this.InitializeConstructor(currentGroup, groupService, studentService, visualizerService);
        }

        /// <summary>
        /// The services must be stored before UpdateCollection runs, because the load reads
        /// _studentService and CurrentGroupId. The weak subscription means the service's event does
        /// not keep this model alive; the open-instance handler receives the model as its first
        /// argument.
        /// </summary>
        private void InitializeConstructor(
            Guid? groupId,
            IGroupService groupService,
            IStudentService studentService,
            IUIVisualizerService visualizerService)
        {
            this._instanceId = _instanceCount++;
            this._groupService = groupService;
            this._visualizerService = visualizerService;
            this._studentService = studentService;

            this.CurrentGroupId = groupId;

            this.UpdateCollection();

            // Точка регистрации на события измениния в списке студентов.
            WeakEventListener<StudentControlModel, IStudentService, EventArgs>.SubscribeToWeakEvent(
                this,
                studentService,
                nameof(this._studentService.CollectionChanged),
                new WeakEventListener<StudentControlModel, IStudentService, EventArgs>.OpenInstanceHandler(this.StudentCollectionChangedEvent));
        }

        /// <summary>
        /// Ignores events whose arguments are not NotifyCollectionChangedEventArgs. Cast is lazy,
        /// so a non-Student item only fails when AddStudents or RemoveStudents enumerate it, inside
        /// their try blocks, where the error is logged.
        /// </summary>
        private void StudentCollectionChangedEvent(StudentControlModel model, object sender, EventArgs e)
        {
            var args = e as NotifyCollectionChangedEventArgs;
            if (args == null)
            {
                return;
            }

            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // Добавлены студенты.
                model.AddStudents(args.NewItems.Cast<Student>());
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                model.RemoveStudents(args.OldItems.Cast<Student>());
            }
            else
            {
                // Наиболее неподходящий для студентов вариант. Обновляем всю выборку.
                model.UpdateCollection();
            }
        }

        protected StudentControlModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// A plain field and not a Catel property: setting it raises no change notification and
        /// does not reload the list.
        /// </summary>
        public Guid? CurrentGroupId
        {
            get
            {
                return this._currentGroupId;
            }

            set
            {
                this._currentGroupId = value;
            }
        }

        public FastObservableCollection<StudentModel> StudentCollection
        {
            get { return this.GetValue<FastObservableCollection<StudentModel>>(StudentCollectionProperty); }
            set { this.SetValue(StudentCollectionProperty, value); }
        }

        /// <summary>
        /// Change notifications are suspended while the contents are replaced, so bound views see
        /// one batched update. Errors from the service or the mapping are logged and swallowed, and
        /// callers never see them.
        /// </summary>
        private void UpdateCollection()
        {
            try
            {
                Logger.Trace($"{this._instanceId}:UpdateCollection begin");

                using (this.StudentCollection.SuspendChangeNotifications())
                {
                    if (this.CurrentGroupId.HasValue)
                    {
                        // ReplaceRange drops the old items; for a group with three active students
                        // the collection ends up holding exactly those three mapped models.
                        this.StudentCollection.ReplaceRange(this._studentService.GetActiveStudentsByGroupId(this.CurrentGroupId.Value).Select(Mapper.Map<Student, StudentModel>));
                    }
                    else
                    {
                        this.StudentCollection.Clear();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                Logger.Trace($"{this._instanceId}:UpdateCollection end");
            }
        }

        /// <summary>
        /// Entries are matched by Id, not by reference, because the event carries entities while
        /// the list holds mapped models.
        /// </summary>
        private void RemoveStudents(IEnumerable<Student> argsOldItems)
        {
            try
            {
                Logger.Trace($"{this._instanceId}:RemoveStudents begin");
                using (this.StudentCollection.SuspendChangeNotifications())
                {
                    if (this.CurrentGroupId.HasValue)
                    {
                        var studentsList = argsOldItems.Select(s => s.Id).ToList();
                        // For removed ids {A, B} and a list holding A and C, only A is removed;
                        // ids absent from the list are ignored.
                        this.StudentCollection.RemoveItems(this.StudentCollection.Where(s => studentsList.Contains(s.Id)));
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                Logger.Trace($"{this._instanceId}:RemoveStudents end");
            }
        }

        private void AddStudents(IEnumerable<Student> argsNewItems)
        {
            try
            {
                Logger.Trace($"{this._instanceId}:AddStudents begin");
                using (this.StudentCollection.SuspendChangeNotifications())
                {
                    if (this.CurrentGroupId.HasValue)
                    {
                        // Each new entity is mapped to a fresh StudentModel and appended at the
                        // end of the list.
                        this.StudentCollection.AddRange(argsNewItems.Select(Mapper.Map<Student, StudentModel>));
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                Logger.Trace($"{this._instanceId}:AddStudents end");
            }
        }

        /// <summary>
        /// Метод который будет выполняться, когда сменится группа.
        /// </summary>
        public void OnGroupChanged()
        {
            // Needs _groupService, which only the public constructors set.
            Logger.Trace($"{this._instanceId}:OnGroupChanged");
            this.CurrentGroupId = this._groupService.GetCurrentGroupId();
            this.UpdateCollection();
        }

        /// <summary>
        /// Builds an unsaved model with a new Guid and today's date for Birthday and DocDt; it is
        /// neither added to StudentCollection nor passed to the service until AddStudent is called.
        /// </summary>
        public StudentModel NewStudent(Guid groupId)
        {
            return new StudentModel
            {
                Id = Guid.NewGuid(),
                Birthday = DateTime.Now.Date,
                DocDt = DateTime.Now.Date,
                IsArchive = false,
                GroupId = groupId,
                CategoryType = 2
            };
        }

        /// <summary>
        /// Queries the service directly and is independent of CurrentGroupId and StudentCollection;
        /// the mapping is deferred until the result is enumerated.
        /// </summary>
        public IEnumerable<StudentModel> GetActiveStudentsByGroupId(Guid groupId)
        {
            var students = this._studentService.GetActiveStudentsByGroupId(groupId);
            return students.Select(Mapper.Map<Student, StudentModel>);
        }

        public IEnumerable<string> GetDocumentOrganizations()
        {
            return this._studentService.GetDocumentOrganizations();
        }

        public bool HaveStudent(Guid studentId)
        {
            return this._studentService.HaveStudent(studentId);
        }

        public bool FindStudentDublicateByStudent(StudentModel studentModel)
        {
            // The model is mapped to a new entity first, because the service compares entities.
            return this._studentService.FindStudentDublicateByStudent(Mapper.Map<Student>(studentModel));
        }

        public void AddStudent(StudentModel studentModel)
        {
            Logger.Debug($"{this._instanceId}:AddStudent {studentModel.Name}");
            // The model becomes a new entity object, which the service adds before the save.
            var student  = Mapper.Map<StudentModel, Student>(studentModel);
            this._studentService.AddStudent(student);
            this.SaveChanges();
        }

        public void SaveStudent(StudentModel studentModel)
        {
            Logger.Debug($"{this._instanceId}:SaveStudent {studentModel.Name}");
            // Finds the tracked entity among the group's active students by Id; First throws
            // InvalidOperationException when none matches, and that exception is not caught here.
            // Mapper.Map then copies the model's values onto that entity before the save.
            var dbGroup = this._studentService.GetActiveStudentsByGroupId(studentModel.GroupId).First(g => g.Id == studentModel.Id);
            Mapper.Map(studentModel, dbGroup);
            this.SaveChanges();
        }

        public void RemoveStudent(StudentModel curStudent)
        {
            Logger.Debug($"{this._instanceId}:RemoveStudent {curStudent.Name}");
            // A new entity is mapped from the model and passed to the service, rather than an
            // entity fetched from it.
            this._studentService.RemoveStudent(Mapper.Map<StudentModel, Student>(curStudent));
            this.SaveChanges();
        }

        /// <summary>
        /// Called by every write method after its change, so each add, edit or removal is committed
        /// at once.
        /// </summary>
        private void SaveChanges()
        {
            this._studentService.SaveChanges();
        }

        public void PrintDialogShow(StudentModel student, List<StudentModel> students)
        {
            var studentModel = Mapper.Map<Student>(student);
            var studentModels = students.Select(Mapper.Map<Student>).ToList();

            // Catel's TypeFactory passes the two lists as constructor arguments and resolves the
            // remaining parameters from the IoC container.
            var viewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<PrintStudentFormViewModel>(studentModel, studentModels);

            // Shows the print form as a modal dialog and discards its result.
            this._visualizerService.ShowDialog(viewModel);
        }
    }
}
