/*
 * Records a student's exam attempt and judges it. Answers become ExamStudent rows, and questions
 * that came from testing blocks also get ExamStudentGims rows tied to a shared archive id; an
 * archive entry may be written last. The list-based SaveTest removes bonus-block questions from
 * the ticket, turns time spent into time remaining and calls the private SaveTest. That overload
 * checks its input, fetches the testing number, links student and exam, saves regular then bonus
 * answers, saves changes, adds the archive entry and saves again. Pass or fail comes from
 * ExamIsCorrect, which counts wrong answers against the exam's error allowance, while the other
 * methods are queries and writes passed to the user database service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB.Entities;
using DB.Data;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Extensions;
using NetExam.DataAccess.DB.Entities;
using NLog;
using SharedNetExam.WCF;
using Exam = Dorleria.NetExam.DB.Entities.Exam;

namespace Dorleria.NetExam.Service
{
	/// <summary>    
	/// The ExamService type.
	/// </summary>    
	public class ExamService : IExamService
	{
		#region Fields

		/// <summary>
		/// Экземпляр логгера.
		/// </summary>
		private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

		#endregion

		#region Ctors

		public ExamService(IUserDbService userDbService, ITicketService ticketService,
			IInstructorService instructorService, ISchoolService schoolService,
			IQuestionService questionService, IExamStudentService examStudentService)
		{
			_userDbService = userDbService;
			_ticketService = ticketService;
			_instructorService = instructorService;
			_schoolService = schoolService;
			_questionService = questionService;
			_examStudentService = examStudentService;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Data access goes through these services: _userDbService for exams, links, archive and
		/// saving, _examStudentService for answer rows and testing numbers, and the rest for
		/// tickets, questions, the current user and the school.
		/// </summary>
		private readonly IExamStudentService _examStudentService;
		private readonly IInstructorService _instructorService;
		private readonly IQuestionService _questionService;
		private readonly ISchoolService _schoolService;
		private readonly ITicketService _ticketService;
		private readonly IUserDbService _userDbService;

		public void AddExam(Exam exam)
		{
			_userDbService.AddExam(exam);
		}

		/// <summary>
		/// Judges one attempt: only this student's answer rows with the given testing number are
		/// kept, so earlier retakes of the same exam do not count.
		/// </summary>
		public bool ExamIsCorrect(Exam exam, Student student, int testingNum = 1)
		{
			var examStudents = _examStudentService.GetExamStudentsByExamId(exam.Id).Where(s => s.Student.Id == student.Id && s.TestingNum == testingNum).ToList();
			return ExamIsCorrect(examStudents, exam);
		}

		/// <summary>
		/// Returns false whenever the exam has no ErrorCount and no bonus answers are present.
		/// </summary>
		public bool ExamIsCorrect(IList<ExamStudent> examStudents, Exam exam)
		{
			// Once any bonus answer exists, the result rests on the bonus answers alone: every
			// distinct bonus answer must be correct, and regular answers are not looked at.
			if (examStudents.Any(e => e.IsBonus))
			{
				return examStudents.Where(s => s.IsBonus).Distinct(new ExamAnswerEqualityComparer()).Count(e => !e.IsCorrect) == 0;
			}

			// Metodik 1 and 6 need strictly fewer errors than ErrorCount, while other values allow
			// exactly ErrorCount; with ErrorCount 2 and two wrong answers, Metodik 1 fails while
			// Metodik 3 passes.
			switch (exam.Metodik)
			{
				case 1:
				case 6:
					{
						// Answers equal under ExamAnswerEqualityComparer are counted once before
						// wrong ones are tallied.
						int cntErrors = examStudents.Where(s => !s.IsBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.IsCorrect);

						if (exam.ErrorCount != null) return cntErrors < exam.ErrorCount;
						break;
					}

				default:
					{
						int cntErrors = examStudents.Where(s => !s.IsBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.IsCorrect);

						if (exam.ErrorCount != null) return cntErrors <= exam.ErrorCount;
						break;
					}
			}

			// Reached only when ErrorCount is null.
			return false;
		}

		public ExamArchiveEntry GetExamArchive(Exam exam, Student student)
		{
			return _userDbService.SelectExamArchive().FirstOrDefault(e => e.ExamId == exam.Id && e.StudentId == student.Id);
		}

		/// <summary>
		/// A null student maps to Guid.Empty, which the Guid overload treats as no student, giving
		/// DateTime.MinValue.
		/// </summary>
		public DateTime GetLastExamDate(Student student, out bool examResult, out Exam exam)
		{
			return GetLastExamDate(student == null ? Guid.Empty : student.Id, out examResult, out exam);
		}

		public IEnumerable<Exam> GetNotEmptyExams()
		{
			// Exams with at least one answer row whose instructor has UserType 1; Distinct removes
			// the repeats that come from one exam having many answer rows.
			return _userDbService.SelectExamStudents().Where(es => es.Exam.Instructor.UserType == 1).Select(s => s.Exam).Distinct().Wrap();
		}

		public IEnumerable<Exam> GetExamsByInstructorStudentMetodik(Guid instructorId, Guid studentId, int metodik)
		{
			return _userDbService.SelectStudentToExams().Where(ste => ste.StudentId == studentId && ste.Exam.InstructorId == instructorId && ste.Exam.Metodik == metodik).Select(ste => ste.Exam);
		}

		public bool HasExamsByMetodik(int metodik)
		{
			return _userDbService.SelectStudentToExams().Any(ste => ste.Exam.Metodik == metodik);
		}

		public IEnumerable<Exam> GetExamsByUserId(Guid userId)
		{
			return _userDbService.SelectExams().Where(es => es.Instructor.Id == userId).Wrap();
		}

		public IEnumerable<Exam> GetExamsByIds(IEnumerable<Guid> examIds)
		{
			return _userDbService.SelectExams().Where(e => examIds.Contains(e.Id));
		}

		public Exam GetExamById(Guid examId)
		{
			return _userDbService.SelectExams().FirstOrDefault(e => e.Id == examId);
		}

		public ExamArchiveEntry GetExamArchiveById(Guid examArchiveId)
		{
			return _userDbService.SelectExamArchive().FirstOrDefault(e => e.Id == examArchiveId);
		}

		public void SaveChanges()
		{
			_userDbService.SaveChanges();
		}

		/// <summary>
		/// No testing blocks and no supplied result are passed, so no ExamStudentGims rows are
		/// written and the archive entry is added only in an Inspector session, with its result
		/// computed by ExamIsCorrect.
		/// </summary>
		public bool SaveTest(Student stud, TimeSpan timeout, TimeSpan bonusTimeout, Exam exam, TicketContract ticket, List<QuestionContract> bonusTicket)
		{
			return SaveTest(stud, timeout, bonusTimeout, exam, ticket, bonusTicket, null, null);
		}

		private bool SaveTest(Student stud, TimeSpan timeout, TimeSpan bonusTimeout, Exam exam, TicketContract ticket, List<QuestionContract> bonusTicket, IList<TestingBlock> testingBlocks, bool? testResult)
		{
			if (stud == null)
			{
				s_logger.Info("SaveTest: Student is not set");
				return false;
			}

			if (exam == null)
			{
				s_logger.Info("SaveTest: Exam is not set");
				return false;
			}

			var studId = stud.Id;
			var examId = exam.Id;
			// The testing number tags every answer row of this attempt, and ExamIsCorrect later
			// filters on it.
			int testingNum = _examStudentService.GetTestingNum(studId, examId);

			// Without a ticket a new one is generated for the student's category, with an empty
			// question list passed by ref.
			if (ticket == null)
			{
				int catType = stud.CategoryType;
				IList<Guid> lastQuestions = new List<Guid>();
				ticket = _ticketService.GenerateNewTicket(catType, ref lastQuestions);
			}

			// A new StudentToExam link is added on every call, a retake included.
			_userDbService.AddStudentToExam(new StudentToExam { Id = Guid.NewGuid(), ExamId = exam.Id, StudentId = stud.Id });

			// This id is shared by the attempt's ExamStudentGims rows and its archive entry, which
			// links them.
			var examArchiveId = Guid.NewGuid();
			// Regular answers are matched only against non-bonus blocks and bonus answers only
			// against bonus blocks; with null blocks both receive null and no block rows are
			// written.
			SaveAnswers(exam, ticket, stud, testingNum, testingBlocks?.Where(b => b.BlockType != EBlockType.Bonus).ToList(), examArchiveId);

			var bonusCount = 0;

			if (bonusTicket != null)
			{
				SaveBonusAnswers(exam, bonusTicket, stud, testingNum, ref bonusCount, testingBlocks?.Where(b => b.BlockType == EBlockType.Bonus).ToList(), examArchiveId);
			}

			// Saving here puts the answer rows in the store before the archive entry is built,
			// whose result may be computed from them.
			_userDbService.SaveChanges();

			// A supplied result always leads to an archive entry; without one, only an Inspector
			// session writes it.
			if (testResult != null || _instructorService.GetCurrentUserType() == UserTypesEnum.Inspector)
			{
				// The bonus timeout goes through Return on bonusTicket with null as the fallback,
				// giving the archive a nullable value.
				AddArchiveEntry(examArchiveId, (timeout), bonusTicket.Return(x => (TimeSpan?)bonusTimeout, null), exam, stud, bonusCount, testingNum, testResult);
			}

			_userDbService.SaveChanges();

			return true;
		}

		/// <summary>
		/// testingBlocks must not be null, as it is read before the call. Time spent is turned into
		/// time remaining: with a 20-minute limit and 15:30 spent, 4:30 is passed on, and
		/// AddArchiveEntry turns it back into 15:30 elapsed. A null exam or limit counts as 0
		/// minutes, and a null exam is then rejected by the private overload.
		/// </summary>
		public bool SaveTest(Student stud, TimeSpan timeout, TimeSpan bonusTimeout, Exam exam, List<QuestionContract> ticket, List<QuestionContract> bonusTicket, IList<TestingBlock> testingBlocks, bool testResult)
		{
			// Вопросы дополнительных блоков сохраняются как дополнительные (bonusTicket), не как вопросы билета
			var bonusIds = new HashSet<Guid>(testingBlocks.Where(b => b.BlockType == EBlockType.Bonus).SelectMany(b => b.QuestionList).Select(q => q.QuestionId));
			// Передано затраченное время, архиву нужен остаток от лимита экзамена
			return SaveTest(stud, TimeSpan.FromMinutes((double)(exam?.TimeLimitInMinutes ?? 0)) - timeout, bonusTimeout, exam, new TicketContract { Questions = ticket.Where(q => !bonusIds.Contains(q.ID)).ToList() }, bonusTicket, testingBlocks, testResult);
		}

		public static TimeSpan RoundTimeSpan(TimeSpan timeSpan) => timeSpan.RoundTimeSpan();

		public void RemoveStudentToExamsByStudentId(Guid studentId)
		{
			_userDbService.SqlArchiveStudentToExams(studentId);
		}

		public IEnumerable<Guid> GetStudentIdsByInstructorAndGroup(Guid instructorId, Guid currentGroupId)
		{
			// Distinct is needed because a student has one link per exam taken.
			return _userDbService.SelectStudentToExams().Where(ste => ste.Exam.InstructorId == instructorId && ste.Student.GroupId == currentGroupId).Select(ste => ste.StudentId).Distinct();
		}

		public bool ExistsExamByInstructorAndStudent(Guid studentId, Guid instructorId)
		{
			return _userDbService.SelectStudentToExams().Any(ste => ste.Exam.InstructorId == instructorId && ste.StudentId == studentId);
		}

		// экзаменовался: есть запись архива экзамена экзаменатора (записи тестов инструктора - для отчета)
		public bool HasExamArchive(Guid studentId) => _userDbService.SelectExamArchive().Any(e => e.StudentId == studentId && e.Exam.Instructor.UserType == 1);

		/// <summary>
		/// The latest archive entry is chosen by its exam's Dt; with no student or no entry the
		/// outputs stay false and null, and DateTime.MinValue is returned.
		/// </summary>
		public DateTime GetLastExamDate(Guid studentId, out bool examResult, out Exam exam)
		{
			examResult = false;
			exam = null;
			DateTime attemptDt = DateTime.MinValue;

			if (studentId != Guid.Empty)
			{
				var tmp = _userDbService.SelectExamArchive()
					.Where(x => x.StudentId == studentId)
					.OrderByDescending(x => x.Exam.Dt)
					.Select(x => new { Exam = x.Exam, Dt = x.Exam.Dt, Student = x.Student })
					.FirstOrDefault();

				if (tmp != null)
				{
					attemptDt = tmp.Dt;
					exam = tmp.Exam;
					// The student's highest testing number on that exam selects the latest retake
					// to judge.
					int testingNum = tmp.Student.ExamStudents.Where(x => x.ExamId == tmp.Exam.Id).Select(s => s.TestingNum).Max();
					examResult = ExamIsCorrect(exam, tmp.Student, testingNum);
				}
			}

			return attemptDt;
		}

		/// <summary>
		/// Copies the current user, student and school into flat fields of the entry; a missing
		/// value falls back to null, an empty Guid or 0, and missing school values become an empty
		/// string.
		/// </summary>
		private void AddArchiveEntry(Guid id, TimeSpan timeout, TimeSpan? bonusTimeout, Exam exam, Student stud, int bonusCount, int testingNum, bool? testResult)
		{
			var instructor = _instructorService.GetCurrentUser();
			// ElapsedTime is the exam limit minus time left. Bonus time allows one minute per
			// bonus question, so 5 questions with 2 minutes left give 3 minutes elapsed; with no
			// bonus answers and a bonus timeout given it stays null. ExamResult prefers the
			// supplied result over ExamIsCorrect.
			_userDbService.AddExamArchive(new ExamArchiveEntry
			{
				Id = id,
				Instructor = instructor,
				InstructorId = instructor.Return(x => x.Id, default(Guid)),
				InspectorFirstName = instructor.Return(x => x.FirstName, null),
				InspectorLastName = instructor.Return(x => x.LastName, null),
				InspectorMiddleName = instructor.Return(x => x.MidName, null),
				JobStatus = instructor.Return(x => x.JobStatus, null),
				JobTitle = instructor.Return(x => x.JobTitle, null),
				Workplace = instructor.Return(x => x.WorkPlace, null),
				StudentId = stud.Return(x => x.Id, default(Guid)),
				FirstName = stud.Return(x => x.FirstName, null),
				LastName = stud.Return(x => x.LastName, null),
				MiddleName = stud.Return(x => x.MidName, null),
				Birthday = stud.Return(x => x.Birthday ?? new DateTime(1901, 1, 1), default(DateTime)),
				IndividualNumber = stud.Return(x => x.Code.ToString(), null),
				VehicleCategory = stud.Return(x => x.CategoryType, 0),
				SchoolInn = (_schoolService.GetSchool().Return(x => x.Inn, null)) ?? "",
				SchoolLic = (_schoolService.GetSchool().Return(x => x.Lic, null)) ?? "",
				SchoolName = (_schoolService.GetSchool().Return(x => x.Name, null)) ?? "",
				ExamId = exam.Return(x => x.Id, default(Guid)),
				Exam = exam,
				ElapsedTime = (System.TimeSpan.FromMinutes((double)exam.TimeLimitInMinutes) - timeout).RoundTimeSpan(),
				ElapsedBonusTime = ((bonusCount == 0 && bonusTimeout != null)) ? null : (System.TimeSpan.FromMinutes((double)bonusCount) - bonusTimeout).RoundTimeSpan(),
				AttemptNumber = GetExamCount(stud.Return(x => x.Id, default(Guid)), exam.Return(x => x.Id, default(Guid))),
				ExamResult = testResult ?? ExamIsCorrect(exam, stud, testingNum)
			});
		}

		private int GetExamCount(Guid studId, Guid examId)
		{
			// Counts the student's distinct other exams held by UserType 1 instructors and adds
			// one, so two earlier exams make this attempt number 3; retakes of the same exam do
			// not raise it.
			return _userDbService.SelectExamStudents().Where(t => t.StudentId == studId && t.ExamId != examId && t.Exam.Instructor.UserType == 1).Select(s => s.ExamId).Distinct().Count() + 1;
		}

		private void SaveAnswers(Exam exam, TicketContract ticket, Student stud, int testingNum, IList<TestingBlock> testingBlocks, Guid examArchiveId)
		{
			foreach (QuestionContract question in ticket.Questions)
			{
				// The row stores the question's PrivateId rather than the contract ID, and
				// AnswerNumber joins the numbers of chosen answers with commas, so answers 1 and 3
				// give 1,3.
				var examStudent = new ExamStudent
				{
					Id = Guid.NewGuid(),
					ExamId = exam.Id,
					QuestionId = _questionService.GetQuestionById(question.ID, null).PrivateId,
					StudentId = stud.Id,
					IsBonus = false,
					IsCorrect = question.IsAnswerCorrect,
					AnswerNumber = string.Join(",", question.Answers.Where(a => a.IsUserSelected).Select(a => a.Num.ToString())),
					TestingNum = testingNum
				};

				_examStudentService.AddExamStudent(examStudent);
				SaveGimsPart(examStudent, question.ID, testingBlocks, examArchiveId);
			}
		}

		/// <summary>
		/// bonusCount rises once per bonus question and later sets the bonus time allowance in
		/// minutes.
		/// </summary>
		private void SaveBonusAnswers(Exam exam, IEnumerable<QuestionContract> bonusTicket, Student stud, int testingNum, ref int bonusCount, IList<TestingBlock> testingBlocks, Guid examArchiveId)
		{
			foreach (var question in bonusTicket)
			{
				var examStudent = new ExamStudent
				{
					Id = Guid.NewGuid(),
					ExamId = exam.Id,
					QuestionId = _questionService.GetQuestionById(question.ID, null).PrivateId,
					StudentId = stud.Id,
					IsBonus = true,
					IsCorrect = question.IsAnswerCorrect,
					AnswerNumber = string.Join(",", question.Answers.Where(a => a.IsUserSelected).Select(a => a.Num.ToString())),
					TestingNum = testingNum
				};

				_examStudentService.AddExamStudent(examStudent);
				SaveGimsPart(examStudent, question.ID, testingBlocks, examArchiveId);

				bonusCount++;
			}
		}

		// ГИМС часть ответа: блок, из которого пришёл вопрос, и его место в блоке
		private void SaveGimsPart(ExamStudent examStudent, Guid questionId, IList<TestingBlock> testingBlocks, Guid examArchiveId)
		{
			// A question found in several blocks is tied to the first of them.
			var block = testingBlocks?.FirstOrDefault(b => b.QuestionList.Any(q => q.QuestionId == questionId));
			if (block == null)
				return;

			// OrderNum is the zero-based position in the block, so the third question gets 2.
			var question = block.QuestionList.First(q => q.QuestionId == questionId);
			_userDbService.AddExamStudentGims(new ExamStudentGims
			{
				Id = Guid.NewGuid(),
				ExamStudentId = examStudent.Id,
				ExamArchiveId = examArchiveId,
				BlockNum = block.BlockNum,
				SubsectionId = block.SubsectionId,
				ThemeId = block.ThemeId,
				UserTicketId = block.UserTicketId,
				OrderNum = block.QuestionList.IndexOf(question),
				QuestionName = question.Name
			});
		}

		#endregion
	}
}
