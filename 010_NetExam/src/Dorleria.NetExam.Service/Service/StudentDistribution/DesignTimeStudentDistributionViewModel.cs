/*
 * Checkbox rows for a student distribution list, plus sample rows for the designer. A StudentItem
 * wraps a Student with checked and enabled flags and raises PropertyChanged on every set, even an
 * unchanged one. When it has an owner, it reports each IsChecked change to that
 * StudentDistribution. The design-time subclass passes a null owner and fills in a sample student,
 * and DtStudentList supplies three such rows.
 */
using Dorleria.NetExam.DB.Entities;
using System.Collections.Generic;

namespace Dorleria.NetExam.Forms
{
    public class StudentItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// May be null, in which case IsChecked only raises its own notification.
        /// </summary>
        private readonly StudentDistribution _owner;
        private bool _isChecked;
        private Student _student;
        private bool _isEnabled;

        public StudentItem(StudentDistribution owner)
        {
            _owner = owner;
            _isEnabled = true;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                if (_owner != null)
                {
                    // Called after the flag is stored and announced, so the owner reads the new
                    // value.
                    _owner.StudentItemChanged(this);
                }
            }
        }

        public Student Student
        {
            get { return _student; }
            set
            {
                _student = value;
                OnPropertyChanged("Student");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first means a handler unsubscribing between the null check and
            // the call cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class DesignTimeStudentDistributionItem : StudentItem
    {
        public DesignTimeStudentDistributionItem(): base(null)
        {
            // With no owner, this only raises PropertyChanged.
            IsChecked = true;
            Student = new Student()
            {
                FirstName = "Иван",
                MidName = "Иванович",
                LastName = "Иванов",
                CategoryType = 1
            };
        }

        public DesignTimeStudentDistributionItem(string firstName, string midName, string lastName, int categoryType): base(null)
        {
             IsChecked = true;
             Student = new Student()
             {
                 FirstName = firstName,
                 MidName = midName,
                 LastName = lastName,
                 CategoryType = categoryType,
            };
        }
    }

    public class DtStudentList: List<DesignTimeStudentDistributionItem>
    {
        public DtStudentList() : base()
        {
            Add(new DesignTimeStudentDistributionItem("Иван", "Иванович", "Иванов", 0));
            Add(new DesignTimeStudentDistributionItem("Петр", "Петрович", "Петров",0));
            Add(new DesignTimeStudentDistributionItem("Сидор", "Сидорович", "Сидоров", 1));
        }
    }

}
