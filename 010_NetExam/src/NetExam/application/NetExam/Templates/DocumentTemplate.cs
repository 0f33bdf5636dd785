/*
 * Builds shared pieces of printed driving-exam forms as WPF panels, and holds the reference texts
 * those forms list. The 37-entry table of graded mistakes for categories B–E is localized through
 * Language.Instance.Get with Russian fallbacks. The exercise names and the category A mistake
 * texts are plain Russian literals. Each protected Get… method builds and returns a new,
 * unparented Grid for one section of a form: candidate and vehicle header, comment box, pass/fail
 * row, and examiner and candidate signature lines. None of these methods share state or depend on
 * call order. AppendToDocument is the virtual entry point and does nothing in this class.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Catel.IoC;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// All data lives in instance fields with initializers, so every new instance calls
    /// Language.Instance.Get once for each localized string and resolves the category service. The
    /// texts therefore reflect the language active when the instance is created, not when a form is
    /// printed.
    /// </summary>
    public class DocumentTemplate: IDocumentGenerator
    {
        /// <summary>
        /// Resolved from Catel's default ServiceLocator in a field initializer, which runs before
        /// any constructor body. IStudentCategoryService must therefore be resolvable before a
        /// DocumentTemplate is created. Only GetHeaderTable uses it.
        /// </summary>
        private readonly IStudentCategoryService _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();

        #region описание ошибок
        /// <summary>
        /// One row of the mistake table. It is a mutable struct with public fields, so reading an
        /// array element yields a copy. Edits must go through the array index, as in
        /// defaultFailDescriptionBCDE[i].regulations = …, to be kept.
        /// </summary>
        public struct TableFail 
        {
            /// <summary>
            /// Group code, not derived from number. In the table below, 1 holds items 2.x, 2 holds
            /// 3.x, 3 holds 4.x and 5 holds 5.x; the value 4 does not occur, so a filter on
            /// category 4 returns nothing.
            /// </summary>
            public int category;
            /// <summary>
            /// Printed item number kept as text, so "2.1" and "2.10" stay distinct. The
            /// localization keys below repeat it literally, so editing a number does not change
            /// which translation is looked up.
            /// </summary>
            public string number;
            /// <summary>
            /// Localized description. Entries 3.12–3.14 carry "&amp;quot;" entity sequences as
            /// literal characters; nothing in this class converts them to quote marks.
            /// </summary>
            public string failDescription;
            /// <summary>
            /// Regulation reference; empty for items 2.2, 3.7 and 5.4. Items 5.1 and 5.3 embed
            /// literal "&lt;LineBreak /&gt;" tags between their list lines, and nothing here turns
            /// them into breaks.
            /// </summary>
            public string regulations;
        }

        /// <summary>
        /// Order: 15 entries for 2.1–2.15, 14 for 3.1–3.14, then 4 for 4.1–4.4 and 4 for 5.1–5.4,
        /// 37 in all. Each Get call passes a key ending in the item number plus the Russian default
        /// text. The field is public and not readonly, so callers may replace the array or change
        /// its elements.
        /// </summary>
        public TableFail[] defaultFailDescriptionBCDE = new TableFail[]
        {
            new TableFail {
                category = 1,
                number = "2.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.1","Осуществлял движение, не пристегнувшись ремнем безопасности"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.1","2.1.2 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.2","Действие или бездействие кандидата в водители, вызвавшее необходимость вмешательства в процесс управления экзаменационным транспортным средством с целью предотвращения возникновения дорожно-транспортного происшествия"),
                regulations = ""
            },
            new TableFail {
                category = 1,
                number = "2.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.3","Не уступил дорогу (создал помеху) транспортному средству, имеющему преимущество"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.3","3.2, 8.1, 8.3-8.5, 8.8, 8.9, 8.12, 9.6, 11.7, 13.4-13.6, 13.8, 13.9, 13.11, 13.12, 15.1, 18.1, 18.3 ПДД")
            },

            new TableFail {
                category = 1,
                number = "2.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.4","Не уступил дорогу (создал помеху) пешеходам, имеющим преимущество"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.4","8.3, 13.1, 13.8, 14.1, 14.3, 14.5, 14.6 ПДД")
            },

            new TableFail {
                category = 1,
                number = "2.5",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.5","Выехал на полосу встречного движения (кроме разрешенных случаев) или на трамвайные пути встречного направления"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.5","8.6, 9.2, 9.3, 9.6, 9.8, 9.12 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.6",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.6","Осуществлял движение на запрещающий сигнал светофора или регулировщика"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.6","6.2-6.4, 6.7, 6.9, 6.10 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.7",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.7", "Не выполнил требования знаков приоритета, запрещающих и предписывающих знаков, дорожной разметки 1.1 (за исключением случаев, указанных в пунктах 3.8 и 3.9 настоящей контрольной таблицы), 1.3, а также знаков особых предписаний"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.7","приложения N 1 и N 2 к ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.8",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.8","Пересек стоп-линию (разметка 1.12) при остановке (при наличии знака 2.5 или при запрещающем сигнале светофора регулировщика)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.8","6.13, приложение N 2 к ПДД ")
            },
            new TableFail {
                category = 1,
                number = "2.9",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.9", "Нарушил правила выполнения обгона"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.9","11.1-11.4 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.10",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.10","Нарушил правила выполнения поворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.10","8.5-8.7 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.11",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.11","Нарушил правила выполнения разворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.11","8.5, 8.8, 8.11 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.12",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.12", "Нарушил правила движения задним ходом "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.12","8.12 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.13",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.13","Нарушил правила проезда железнодорожных переездов"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.13","15.1-15.4, 12.4 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.14",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.14","Превысил разрешенную максимальную скорость движения "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.14","10.1-10.4 ПДД")
            },
            new TableFail {
                category = 1,
                number = "2.15",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.15","Использовал во время движения телефон и (или) иное средство связи"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.15","2.7 ПДД ")
            },



            new TableFail {
                category = 2,
                number = "3.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.1","Выехал на перекресток или остановился на пешеходном переходе при образовавшемся заторе"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.1","13.2, 14.4 ПДД ")
            },
            new TableFail {
                category = 2,
                number = "3.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.2", "Нарушил правила остановки или стоянки "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.2","12.1-12.5, 12.7, 12.8 ПДД")
            },
            new TableFail {
                category = 2,
                number = "3.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.3","Не подал сигнал световым указателем поворота перед началом движения, перестроением, поворотом (разворотом) или остановкой"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.3","8.1 ПДД")
            },
            new TableFail {
                category = 2,
                number = "3.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.4","В установленных случаях не снизил скорость и (или) не остановился"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.4","11.5, 14.2, 14.7 ПДД")
            },
            new TableFail {
                category = 2,
                number = "3.5",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.5","Нарушил правила перевозки пассажиров"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.5","2.1.2, 22.7 ПДД")
            },
            new TableFail {
                category = 2,
                number = "3.6",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.6","Нарушил правила применения аварийной сигнализации и знака аварийной остановки"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.6","7.1, 7.2 ПДД")
            },
            new TableFail {
                category = 2,
                number = "3.7",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.7","Не приступил к выполнению задания экзаменатора (проигнорировал)"),
                regulations = ""
            },
            new TableFail {
                category = 2,
                number = "3.8",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.8","Допустил ошибку при выполнении постановки транспортного средства на место стоянки при движении задним ходом с поворотом на 90 градусов"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.8","12.1-12.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail {
                category = 2,
                number = "3.9",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.9",
                    "Допустил ошибку при выполнении постановки транспортного средства на место стоянки параллельно тротуару (краю проезжей части) при движении задним ходом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.9","17.1-17.4 приложения N 8 к Административному регламенту ")
            },
            new TableFail {
                category = 2,
                number = "3.10",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.10",
                    "Допустил ошибку при выполнении разворота транспортного средства в ограниченном пространстве (при ограниченной ширине проезжей части) с использованием движения задним ходом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.10","24.1-24.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail {
                category = 2,
                number = "3.11",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.11","Допустил ошибку при выполнении остановки и начале движения на подъеме и на спуске"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.11","28.1-28.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail {
                category = 2,
                number = "3.12",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.12",
                    "Допустил ошибку при выполнении прямолинейного движения задним ходом и парковкой для погрузки (разгрузки) на погрузочной эстакаде (платформе) " +
                    "(для транспортных средств категорий &quot;С&quot; и &quot;СЕ&quot; и подкатегорий &quot;С1&quot; и &quot;С1Е&quot;)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.12","20.1-20.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail {
                category = 2,
                number = "3.13",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.13",
                    "Допустил ошибку при выполнении остановки для безопасной посадки или высадки пассажиров " +
                    "(для транспортных средств категорий &quot;D&quot; и &quot;DE&quot; и подкатегорий &quot;D1&quot; и &quot;D1E&quot;)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.13","31.1-31.2 приложения N 8 к Административному регламенту")
            },
            new TableFail {
                category = 2,
                number = "3.14",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.14",
                    "Допустил ошибку при выполнении сцепления и расцепления или расцепления и повторного сцепления прицепа с тягачом " +
                    "(для транспортных средств категорий &quot;BE&quot;, &quot;СЕ&quot; и &quot;DE&quot; и подкатегорий &quot;С1Е&quot; и &quot;D1E&quot;, за исключением сочлененных автобусов)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.14","37.1-37.3 приложения N 8 к Административному регламенту ")
            },



            new TableFail
            {
                category = 3,
                number = "4.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.1","Не выполнил требования дорожной разметки (кроме разметки 1.1, 1.3, 1.12)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.1","приложения N 1 и N 2 к ПДД ")
            },
            new TableFail
            {
                category = 3,
                number = "4.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.2","Нарушил правила расположения транспортного средства на проезжей части"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.2","9.3, 9.4, 9.7-9.10, 2.7, 9.10-9.11, 3.6, 3.16 ПДД, допустил наезд на бордюр ")
            },
            new TableFail
            {
                category = 3,
                number = "4.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.3","Двигался без необходимости со слишком малой скоростью, создавая помехи другим транспортным средствам"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.3","10.5 ПДД ")
            },
            new TableFail
            {
                category = 3,
                number = "4.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.4","Нарушил правила пользования внешними световыми приборами или звуковым сигналом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.4","19.1-19.5, 19.8, 19.10 ПДД ")
            },



            new TableFail
            {
                category = 5,
                number = "5.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.1","Несвоевременно подал сигнал поворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.1","8.2 ПДД,<LineBreak /> - не выключил сигнал указателя поворота по завершении маневра; " +
                    "<LineBreak />- подал (включил) сигнал указателя поворота при начале или в процессе совершения маневра;" +
                    "<LineBreak /> - ввел в заблуждение других участников дорожного движения сигналом указателя поворота ")
            },
            new TableFail
            {
                category = 5,
                number = "5.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.2","Неправильно оценил дорожную обстановку"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.2","3.1, 13.6, 13.9, 13.11, 17.1, 18.1, 24.11 ПДД")
            },
            new TableFail
            {
                category = 5,
                number = "5.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.3","Неуверенно пользовался органами управления транспортного средства, не обеспечивал плавность движения "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.3","- при начале движения допустил резкий старт (рывок, пробуксовка); " +
                    "<LineBreak />- резко затормозил при отсутствии необходимости предотвращения дорожно-транспортного происшествия; " +
                    "<LineBreak />- не обеспечил плавность движения; " +
                    "<LineBreak />- начал движение, включив не верную передачу; " +
                    "<LineBreak />- долго переключал передачу во время движения;" +
                    "<LineBreak />- двигался без необходимости со слишком малой скоростью;" +
                    "<LineBreak />- был дезориентирован в органах управления;" +
                    "<LineBreak />- без необходимости задействовал другие органы управления;" +
                    "<LineBreak />- начал движение с включенным стояночным тормозом;" +
                    "<LineBreak />- допустил остановку двигателя;" +
                    "<LineBreak />- допустил неконтролируемый откат транспортного средства назад на участке подъема без угрозы совершения ДТП")
            },
            new TableFail
            {
                category = 5,
                number = "5.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.4","Допустил иные нарушения ПДД"),
                regulations = ""
            }
        };
        #endregion

        #region Название упражнений
        /// <summary>
        /// 19 exercise names stored as plain literals rather than through Language.Instance.Get, so
        /// they print in Russian whatever the language. The escaped \" marks quote the vehicle
        /// category letters. The field is protected and not readonly, so a derived template can
        /// swap the list.
        /// </summary>
        protected string[] defaultManagementSkill = new string[]
        {
            "Постановка транспортного средства на место стоянки при движении задним ходом с поворотом на 90 градусов",
            "Постановка транспортного средства на место стоянки параллельно тротуару (краю проезжей части) при движении задним ходом",
            "Разворот транспортного средства в ограниченном пространстве (при ограниченной ширине проезжей части) с использованием движения задним ходом",
            "Остановка и начало движения на подъеме и на спуске",
            "Постановка транспортного средства параллельно тротуару (краю проезжей части) при движении по направлению вперед",
            "Проезд регулируемого перекрестка (при его наличии)",
            "Проезд нерегулируемого перекрестка равнозначных дорог (при его наличии)",
            "Проезд нерегулируемого перекрестка неравнозначных дорог",
            "Левые и правые повороты",
            "Проезд железнодорожного переезда (при наличии)",
            "Перестроение на участке дороги, имеющей 2 или более полосы для движения в одном направлении (при наличии)",
            "Обгон или опережение",
            "Движение с максимальной разрешенной скоростью",
            "Проезд пешеходных переходов и мест остановок маршрутных транспортных средств",
            "Торможение и остановка при движении на различных скоростях",
            "Прямолинейное движение задним ходом и парковка для погрузки (разгрузки) на погрузочной эстакаде (платформе) (для транспортных средств категорий \"С\" и \"СЕ\" и подкатегорий \"С1\" и \"С1Е\")",
            "Сцепление и расцепление или расцепление и повторное сцепление прицепа с Тягачом (для транспортных средств категорий \"BE\", \"СЕ\" и \"DE\" и подкатегорий \"С1Е\" и \"D1E\", за исключением сочлененных автобусов)",
            "Разворот на перекрестке и вне перекрестка (для транспортных средств категорий \"BE\", \"СЕ\" и \"DE\" и подкатегорий \"С1Е\" и \"D1E\" при наличии возможности осуществления разворота)",
            "Остановка для безопасной посадки или высадки пассажиров (для транспортных средств категорий \"D\" и \"DE\" и подкатегорий \"D1\" и \"D1E\")",

        };
        #endregion

        #region Описание ошибок категории A

        protected string[] defaultFailDescriptionA = new string[]
        {
            "Не приступил к выполнению упражнения (\u00a0162.1)",
            "Сбил разметочное оборудование (162.2)",
            "Выехал за границы участков упражнений (\u00a0162.3)",
            "Пересек линию \"СТОП\" (162.4)",
            "Не пересек контрольную линию (\u00a0162.5)",
            "Отклонился от заданной траектории движения (\u00a0162.6)",
            "Допустил остановку двигателя (162.7)",
            "Остановился до линии разметки на расстоянии, превышающем контрольное значение (162.8)",
            "Осуществлял движение задним ходом в случае, если движение задним ходом не предусмотрено (162.9)",
            "Пользоваться телефоном (162.10)",
            "Покинул экзамен (отказался от выполнения упражнения) (\u00a0162.11)",
            "Воспользовался тормозной системой 2 и более раз (\u00a0162.12.1)",
            "Превысил время выполнения упражнения \"Прямолинейное движение, экстренное торможение\" (162.12.2)",
            "Превысил время выполнения упражнения \"Скоростное маневрирование\" (162.13.1)",
            "Коснулся ногой (ногами) поверхности площадки (\u00a0162.13.2)",
            "Допустил опрокидывание транспортного средства (\u00a0162.13.3)",
            "Не включил нейтральную передачу, не поднял левую руку (162.13.4)"
        };
        #endregion

        #region Печать результатов экзамена
        /// <summary>
        /// The base version leaves doc unchanged. A derived template can override it and compose
        /// pages from the protected builders below.
        /// </summary>
        public virtual void AppendToDocument(FixedDocument doc) { }
        /// <summary>
        /// Builds the exam result row. It is three bordered cells in row 1: a caption followed by
        /// the two outcome labels. The method takes no exam data, so neither outcome is marked.
        /// </summary>
        protected Panel GetFooterResult()
        {
            // The 5-unit top margin, used by every builder here, separates this panel from
            // whatever the caller stacks above it.
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            // "<= 3" keeps adding until there are 4 rows (0–3), each with MinHeight 20. Only row 1
            // has content, so rows 0, 2 and 3 act as 20-unit spacers, and the panel is at least 80
            // units tall.
            while (grid.RowDefinitions.Count <= 3)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 20 });
            // Three default (star) columns share the width equally until the MaxWidth caps below
            // apply.
            while (grid.ColumnDefinitions.Count < 3)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Caps keep the two outcome columns at most 100 units wide each, while the caption
            // column can grow to 700.
            grid.ColumnDefinitions[0].MaxWidth = 700;
            grid.ColumnDefinitions[1].MaxWidth = 100;
            grid.ColumnDefinitions[2].MaxWidth = 100;

            // GetNewBorder returns an element whose Child is a TextBlock; GetInspectorComment
            // relies on that by casting. The caption goes in row 1, column 0.
            var textBlock = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExamResult111", "Результат экзамена"));
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 1);
            Grid.SetColumn(textBlock, 0);

            // Pass label in column 1 of the same row, so it lines up with the caption.
            textBlock = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.PassExam", "СДАН"));
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 1);
            Grid.SetColumn(textBlock, 1);

            // Fail label in column 2. The three cells together occupy the only filled row.
            textBlock = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.NoPassExam", "НЕ СДАН"));
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 1);
            Grid.SetColumn(textBlock, 2);

            // The grid has no parent yet; the caller must add it to a page or container.
            return grid;
        }
        /// <summary>
        /// Builds an empty comment box headed by a numbered caption, sized to leave free space
        /// under the caption.
        /// </summary>
        protected Panel GetInspectorComment()
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            // "<= 21" yields 22 rows of MinHeight 20, so the panel is at least 440 units tall: 400
            // for the spanned box plus 40 for rows 20 and 21 below it.
            while (grid.RowDefinitions.Count <= 21)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 20 });
            // A single column, so the box takes the full width given to the panel.
            while (grid.ColumnDefinitions.Count < 1)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // The casts assume GetNewBorder puts a TextBlock in Child; any other child type makes
            // the cast throw InvalidCastException. The 5-unit margin and left/top alignment pin
            // the caption to the upper-left corner instead of centring it in the tall box.
            var textBlock = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExaminerIsComment", "6. Комментарий экзаменатора о допущенных ошибках (нарушениях)"));
            ((TextBlock)textBlock.Child).Margin = new Thickness(5);
            ((TextBlock)textBlock.Child).TextAlignment = TextAlignment.Left;
            ((TextBlock)textBlock.Child).VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 0);
            // Spanning rows 0–19 (20 rows × 20 units minimum) stretches the bordered caption into
            // a box at least 400 units high.
            Grid.SetRowSpan(textBlock, 20);

            // Returned unparented, like every builder here.
            return grid;
        }
        /// <summary>
        /// Builds the examiner signature line: a caption, a blank signature field and a name field.
        /// When fillInspectorFio is false the name field stays blank and examArchive is not read.
        /// </summary>
        protected Panel GetFooterInspector(ExamArchiveEntry examArchive, bool fillInspectorFio)
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            // Rows here have Auto height without MinHeight, so the unused rows 1–3 take no space.
            while(grid.RowDefinitions.Count<=3)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while(grid.ColumnDefinitions.Count<3)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Row is left at its default of 0. The caption spans columns 0–1, so it shares column
            // 1 with panel1; top-left alignment keeps it in the corner of that area.
            var textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            textBlock.FontSize = 14;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock);
            Grid.SetColumnSpan(textBlock, 2);

            // The signature field gets empty content, so only its line and the "(подпись
            // экзаменатора)" hint print.
            var panel1 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
            grid.Children.Add(panel1);
            Grid.SetColumn(panel1, 1);
            // An empty string rather than null is passed on when the name is not requested.
            var inspectorFio = "";
            // Formats "last name + first initial + middle initial": LastName "Abc", FirstName
            // "Def", MiddleName "Ghi" gives "Abc D.G.". With a null or empty middle name it gives
            // "Abc D.". Substring(0, 1) on the middle name runs only after the IsNullOrEmpty check
            // has ruled out an empty value.
            if (fillInspectorFio)
                inspectorFio = $"{examArchive.InspectorLastName} {examArchive.InspectorFirstName.SubstringSafe(0, 1)}.{(string.IsNullOrEmpty(examArchive.InspectorMiddleName) ? "" : examArchive.InspectorMiddleName.Substring(0, 1) + ".")}";


            // The name field goes in column 2, with a 10-unit left margin so it does not run into
            // the signature field.
            var panel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudentNew", "(инициалы, фамилия)"), inspectorFio);
            panel2.Margin = new Thickness(10, 0, 0, 0);
            grid.Children.Add(panel2);
            Grid.SetColumn(panel2, 2);

            return grid;
        }
        /// <summary>
        /// Builds the candidate's acknowledgement line in the same three-column layout as
        /// GetFooterInspector. The name is always filled in, from
        /// examArchive.StudentDisplayShortName, so examArchive must not be null.
        /// </summary>
        protected Panel GetFooterStudent(ExamArchiveEntry examArchive)
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            while (grid.RowDefinitions.Count <= 3)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (grid.ColumnDefinitions.Count < 3)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            var fio = examArchive.StudentDisplayShortName;
            // The "\n" in the default text splits the caption over two lines; the left text
            // alignment set below keeps both lines flush left.
            var textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliarNew", "Кандидат в водители \n (с результатом экзамена ознакомлен)"));
            textBlock.FontSize = 14;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.TextAlignment = TextAlignment.Left;
            grid.Children.Add(textBlock);
            // As in the examiner footer, the caption spans columns 0–1 and overlaps panel1 in
            // column 1.
            Grid.SetColumnSpan(textBlock, 2);

            var panel1 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
            grid.Children.Add(panel1);
            Grid.SetColumn(panel1, 1);

            // Name field filled with the short display name read above.
            var panel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudentNew", "(инициалы, фамилия)"), fio);
            panel2.Margin = new Thickness(10, 0, 0, 0);
            grid.Children.Add(panel2);
            Grid.SetColumn(panel2, 2);


            return grid;
        }
        /// <summary>
        /// Builds the form header: date and category, time and transmission, location, then a
        /// candidate column and a vehicle column, and an examiner row. Only the category and the
        /// candidate's name and birth date come from examArchive; every other content field is
        /// passed as an empty string.
        /// </summary>
        protected Panel GetHeaderTable(ExamArchiveEntry examArchive)
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            // 13 Auto rows and 2 columns. Rows 0 and 10–12 get no content and collapse to zero
            // height.
            while (grid.RowDefinitions.Count <= 12)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Each GetPanelTitle_Content call takes a title, a content value and a hint. Date,
            // time, transmission, location, brand, model, registration number and examiner all get
            // "" as content.
            var panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfTheNew", "Дата"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 1);

            // The category shown is the Value of the first entry whose Key equals
            // examArchive.VehicleCategory. GetStudentCategories is queried on each call. If no key
            // matches, First throws InvalidOperationException and no header is built.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategoryShortNew", "Категория транспортного средства"),
                _studentCategoryService.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportTime", "Время"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 2);
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportTransmissionType", "Тип трансмиссии"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 2);

            // The location row spans both columns (row 3).
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLocation", "Место проведения"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 3);
            Grid.SetColumnSpan(panel, 2);

            // Bold 14-point headings in row 4 start the two columns: candidate data on the left
            // (column 0) and vehicle data on the right (column 1).
            var textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportDriverCandidate", "Кандидат в водители"));
            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, 4);

            textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTransportVehicle", "Транспортное средство"));
            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            Grid.SetRow(textBlock, 4);

            // Candidate fields go in rows 5–8 of column 0, and the vehicle fields in the same rows
            // of column 1, so each pair shares a row height.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastNameNew", "Фамилия:"),
                examArchive.LastName, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 5);
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCarBrandNew", "Марка:"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 5);
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstNameNew", "Имя:"), examArchive.FirstName, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 6);
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportModelNew", "Модель:"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 6);
            // The third argument is the hint line; here it marks the middle name as optional. An
            // empty MiddleName still prints the field with its hint.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleNameNew", "Отчество:"), examArchive.MiddleName,
                 Language.Instance.Get("PrintForm.ReportIfAvailable", "(при наличии)"));
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 7);
            // The "\n" in the title breaks it over two lines. The cast assumes
            // GetPanelTitle_Content puts the title TextBlock first among its children; it is
            // left-aligned so the two title lines line up.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportRegistrationNumberNew", "Государственный \n регистрационный номер: "), "", "");
            ((TextBlock)panel.Children[0]).TextAlignment = TextAlignment.Left;
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 7);
            // ToShortDateString follows the current thread culture. For example, 3 May 1990 prints
            // as 03.05.1990 under ru-RU and as 5/3/1990 under en-US.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthdayNew", "Дата рождения:"), examArchive.Birthday.ToShortDateString(), "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 8);

            // The examiner row (row 9) spans both columns with empty content. Its hint lists the
            // details expected there: position, unit, rank, initials and surname.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), "",
                Language.Instance.Get("PrintForm.InspectorDataShortNew", "(должность, подразделение, специальное звание, инициалы, фамилия)"));
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 9);
            Grid.SetColumnSpan(panel, 2);

            // Returned unparented. The caller decides where the header goes relative to the other
            // sections.
            return grid;
        }
        #endregion
    }
}
