/*
 * Builds a fixed list of five sample question contracts, each with a set GUID, a number from 1 to
 * 5 and two answers. The answers cover different mixes of user selection and correctness, so views
 * bound to it show varied states without a server.
 */
using System;
using System.Collections.Generic;
using SharedNetExam.WCF;
using System.Collections.ObjectModel;


namespace Dorleria.NetExam.Controls
{
  public class DesignTimeQuestionContractList : List<QuestionContract>
  {
    public DesignTimeQuestionContractList()
    {
      AddRange(new[]
      {
        new QuestionContract
        {
          ID = new Guid("5fb9df97-5b69-49d1-b8cb-6abe2b47a8e9"),
          Num = 1,
          Answers = new ObservableCollection<AnswerContract>
          {
            new AnswerContract
            {
              IsUserSelected = true,
              IsCorrect = true
            },
            new AnswerContract
            {
              IsUserSelected = true
            }
          }
        },
        new QuestionContract
        {
          ID = new Guid("721e5bdd-e31d-41f4-a2d1-fe147753b112"),
          Num = 2,
          Answers = new ObservableCollection<AnswerContract>
          {
            new AnswerContract
            {
              IsUserSelected = true
            },
            new AnswerContract
            {
              IsUserSelected = false,
              IsCorrect = true
            }
          }
        },
        new QuestionContract
        {
          ID = new Guid("c7c9be79-7db0-44ec-b845-f6db4b61634c"),
          Num = 3,
          Answers = new ObservableCollection<AnswerContract>
          {
            new AnswerContract
            {
              IsUserSelected = true
            },
            new AnswerContract
            {
              IsUserSelected = true
            }
          }
        },
        new QuestionContract
        {
          ID = new Guid("24c364ca-d5e8-4687-8403-49fe5fad8064"),
          Num = 4,
          Answers = new ObservableCollection<AnswerContract>
          {
            new AnswerContract
            {
              IsUserSelected = false
            },
            new AnswerContract
            {
              IsUserSelected = false
            }
          }
        },
        new QuestionContract
        {
          ID = new Guid("9effeb00-5325-49c4-a783-cda9ce23f070"),
          Num = 5,
          Answers = new ObservableCollection<AnswerContract>
          {
            new AnswerContract
            {
              IsUserSelected = false
            },
            new AnswerContract
            {
              IsUserSelected = false
            }
          }
        }
      });
    }
  }
}
