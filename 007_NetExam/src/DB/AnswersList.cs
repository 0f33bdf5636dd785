/*
 * An ObservableCollection of Answer that adds no members of its own.
 */
using System.Collections.ObjectModel;
using System.Data.Entity;
using Dorleria.NetExam.Infrastructure.Entities;
using Microsoft.Practices.Unity;
using Dorleria.Toolkit.Extensions;

namespace NetExam.DB
{
	class AnswersList : ObservableCollection<Answer>
	{
	}
}
