/*
 * Builds a fixed sample test screen without calling any service: one fake student that is both
 * listed and selected, GIMS settings in individual-testing mode, and one block of nine fake
 * questions. That block is handed to a design-time process-control view model. All values come
 * from literals or FakeO.
 */
using Dorleria.NetExam.ViewModels;
using Dorleria.NetExam.TestGenerator;
using RalveVex.SharedDTO;
using SharedNetExam;
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Models;
using DB.Data;

namespace Dorleria.NetExam.ViewModels
{
    public class DesignTimeTestViewModel : TestViewModel
    {
        public DesignTimeTestViewModel()
        {
            // FakeO fills every property the lambdas leave unset; only the three name fields, the
            // card number and a random nullable birthday are pinned here.
            StudentViewModel s1 = new DesignTimeStudentViewModel(FakeO.Create.Fake<StudentModel>(
                c => c.FirstName = "Имявич",
                c => c.LastName = "Фамилиевич",
                c => c.MidName = "Отчестович",
                c => c.CardNumber = "номер карты",
                c => c.Birthday = FakeO.Data.Random<DateTime?>()
                ));
            
            // The same instance goes into the list and becomes the current student, so both the
            // list and the detail bindings show it.
            StudentsList.Add(s1);
            StudentViewModel = s1;
            GimsClientTestSettingsViewModel = new GimsClientTestSettingsViewModel
            {
                SelectedShipType = new Group { Name = "Выбранный тип судна" },
                SelectedShipRegion = new Group { Name = "Выбранный район плавания" },
                IsAllTesting = false,
                IsIndividualTesting = true
            };

            List<TestingBlock> testingBlocks = new List<TestingBlock> ();
            // A bound of 1 gives a single block named "Block 0"; raise it to get more blocks.
            for (int i = 0; i < 1; i++)
            {
                List<QuestionDescriptor> questionDescriptors = new List<QuestionDescriptor>();
                for (int j = 0; j < 9; j++)
                {

                    // QuestionNumber takes j, so numbers run from 0 to 8 here, while the real
                    // generators number from 1.
                    QuestionDescriptor questionDescriptor = FakeO.Create.Fake<QuestionDescriptor>(
                        c => c.Name = "T5.4 B125",
                        c => c.QuestionNumber = j,
                        c => c.QuestionId = Guid.NewGuid()
                        );
                    questionDescriptors.Add(questionDescriptor);
                }
                TestingBlock testingBlock = new TestingBlock
                {
                    QuestionList = questionDescriptors,
                    Name = String.Format("Block {0}", i)
                    
                };
                testingBlocks.Add(testingBlock);
            }
            TestProcessControlViewModel = new DesignTimeTestProcessControlViewModel(testingBlocks, ETestTypes.GenerateTestTicket);
            

        }
    }
}
