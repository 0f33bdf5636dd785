/*
 * Node of a student's test tree. The first constructor builds a branch from the given child nodes.
 * The second builds a leaf that carries an archive id and starts with an empty child list.
 */
using System;
using System.Collections.Generic;
using Catel.Collections;
using Catel.MVVM;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>Узел дерева тестов ученика: дата, вид теста или сам тест (его запись в архиве).</summary>
    public class TestTreeItemViewModel : ViewModelBase
    {
        public TestTreeItemViewModel(string name, IEnumerable<TestTreeItemViewModel> children)
        {
            Name = name;
            Children = new FastObservableCollection<TestTreeItemViewModel>(children);
        }

        public TestTreeItemViewModel(string name, Guid examArchiveId)
        {
            Name = name;
            ExamArchiveId = examArchiveId;
            Children = new FastObservableCollection<TestTreeItemViewModel>();
        }

        public string Name { get; }

        /// <summary>
        /// Left as Guid.Empty on branch nodes built by the children constructor.
        /// </summary>
        public Guid ExamArchiveId { get; }

        public FastObservableCollection<TestTreeItemViewModel> Children { get; }
    }
}
