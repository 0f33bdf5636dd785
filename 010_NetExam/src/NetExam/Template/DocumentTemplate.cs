/*
 * Supplies the shared content and layout pieces for printable exam record documents: default
 * tables of driving violations, manoeuvre names and category 'A' violation texts, plus helpers
 * that each build one WPF Grid block (header table, examiner comment box, result marks, candidate
 * and examiner signature footers). Concrete subclasses implement AppendToDocument and compose
 * these blocks into a FixedDocument. Each helper creates a new Grid with a 5-unit top margin, adds
 * rows and columns through while loops, places child elements built by GenerateUtils and returns
 * the grid, so calls do not depend on each other and may run in any order. The default tables are
 * instance field initializers, so their Language.Instance.Get lookups run again each time a
 * subclass is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common;
using Dorleria.Toolkit.Extensions;
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using NetExam.Template.Docs;

namespace NetExam.Template
{
    /// <summary>
    ///     Базовый класс для шаблонов документов
    /// </summary>
    public abstract class DocumentTemplate : IDocumentGenerator
    {
        /// <summary>
        ///     Описание нарушений 'B', 'C', 'D', 'E'
        /// </summary>
        public TableFail[] DefaultFailDescriptionBcde =
        {
            new TableFail
            {
                // Category groups rows by the prefix of their number: every "2.x" row uses 1,
                // every "3.x" row uses 2, every "4.x" row uses 3 and every "5.x" row uses 5. Each
                // text is fetched with a resource key and a Russian default. Rows 2.2, 3.7 and 5.4
                // assign an empty regulations string directly, with no lookup. Some defaults carry
                // literal "<LineBreak />" tags or "&quot;" entities inside the string itself.
                // Unlike the two tables below, this array is public.
                category = 1, 
                number = "2.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.1", "Осуществлял движение, не пристегнувшись ремнем безопасности"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.1", "2.1.2 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.2", "Действие или бездействие кандидата в водители, вызвавшее необходимость вмешательства в процесс управления экзаменационным транспортным средством с целью предотвращения возникновения дорожно-транспортного происшествия"),
                regulations = ""
            },
            new TableFail
            {
                category = 1, 
                number = "2.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.3", "Не уступил дорогу (создал помеху) транспортному средству, имеющему преимущество"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.3", "3.2, 8.1, 8.3-8.5, 8.8, 8.9, 8.12, 9.6, 11.7, 13.4-13.6, 13.8, " +
                                   "13.9, 13.11, 13.12, 15.1, 18.1, 18.3 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.4", "Не уступил дорогу (создал помеху) пешеходам, имеющим преимущество"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.4", "8.3, 13.1, 13.8, 14.1, 14.3, 14.5, 14.6 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.5",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.5", "Выехал на полосу встречного движения (кроме разрешенных случаев) или на трамвайные пути встречного направления"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.5", "8.6, 9.2, 9.3, 9.6, 9.8, 9.12 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.6",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.6", "Осуществлял движение на запрещающий сигнал светофора или регулировщика"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.6", "6.2-6.4, 6.7, 6.9, 6.10 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.7",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.7", "Не выполнил требования знаков приоритета, запрещающих и предписывающих знаков, дорожной разметки 1.1, 1.3 " + "(за исключением случаев, указанных в пунктах 3.8 и 3.9 экзаменационного листа), а также знаков особых предписаний"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.7", "приложения N 1 и N 2 к ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.8",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.8", "Пересек стоп-линию (разметка 1.12) при остановке (при наличии знака 2.5 или при запрещающем сигнале светофора регулировщика)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.8", "6.13, приложение N 2 к ПДД ")
            },
            new TableFail
            {
                category = 1, 
                number = "2.9",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.9", "Нарушил правила выполнения обгона"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.9", "11.1-11.4 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.10",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.10", "Нарушил правила выполнения поворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.10", "8.5-8.7 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.11",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.11", "Нарушил правила выполнения разворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.11", "8.5, 8.8, 8.11 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.12",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.12", "Нарушил правила движения задним ходом "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.12", "8.12 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.13",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.13", "Нарушил правила проезда железнодорожных переездов"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.13", "15.1-15.4, 12.4 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.14",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.14", "Превысил разрешенную максимальную скорость движения "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.14", "10.1-10.4 ПДД")
            },
            new TableFail
            {
                category = 1, 
                number = "2.15",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_2.15", "Использовал во время движения телефон и (или) иное средство связи"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_2.15", "2.7 ПДД ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.1", "Выехал на перекресток или остановился на пешеходном переходе при образовавшемся заторе"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.1", "13.2, 14.4 ПДД ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.2", "Нарушил правила остановки или стоянки "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.2", "12.1-12.5, 12.7, 12.8 ПДД")
            },
            new TableFail
            {
                category = 2, 
                number = "3.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.3", "Не подал сигнал световым указателем поворота перед началом движения, перестроением, поворотом (разворотом) или остановкой"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.3", "8.1 ПДД")
            },
            new TableFail
            {
                category = 2, 
                number = "3.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.4", "В установленных случаях не снизил скорость и (или) не остановился"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.4", "11.5, 14.2, 14.7 ПДД")
            },
            new TableFail
            {
                category = 2, 
                number = "3.5",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.5", "Нарушил правила перевозки пассажиров"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.5", "2.1.2, 22.7 ПДД")
            },
            new TableFail
            {
                category = 2, 
                number = "3.6",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.6", "Нарушил правила применения аварийной сигнализации и знака аварийной остановки"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.6", "7.1, 7.2 ПДД")
            },
            new TableFail
            {
                category = 2, 
                number = "3.7",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.7", "Не приступил к выполнению задания экзаменатора (проигнорировал)"),
                regulations = ""
            },
            new TableFail
            {
                category = 2, 
                number = "3.8",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.8", "Допустил ошибку при выполнении постановки транспортного средства на место стоянки при движении задним ходом с поворотом на 90 градусов"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.8", "12.1-12.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.9",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.9", "Допустил ошибку при выполнении постановки транспортного средства на место стоянки параллельно тротуару (краю проезжей части) при движении задним ходом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.9", "17.1-17.4 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.10",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.10", "Допустил ошибку при выполнении разворота транспортного средства в ограниченном пространстве (при ограниченной ширине проезжей " + "части) с использованием движения задним ходом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.10", "24.1-24.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.11",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.11", "Допустил ошибку при выполнении остановки и начале движения на подъеме и на спуске"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.11", "28.1-28.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.12",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.12", "Допустил ошибку при выполнении прямолинейного движения задним ходом и парковкой для погрузки (разгрузки) на погрузочной эстакаде (платформе) " + "(для транспортных средств категорий &quot;С&quot; и &quot;СЕ&quot; и подкатегорий &quot;С1&quot; и &quot;С1Е&quot;)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.12", "20.1-20.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 2, 
                number = "3.13",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.13", "Допустил ошибку при выполнении остановки для безопасной посадки или высадки пассажиров " + "(для транспортных средств категорий &quot;D&quot; и &quot;DE&quot; и подкатегорий &quot;D1&quot; и &quot;D1E&quot;)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.13", "31.1-31.2 приложения N 8 к Административному регламенту")
            },
            new TableFail
            {
                category = 2, 
                number = "3.14",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_3.14", "Допустил ошибку при выполнении сцепления и расцепления или расцепления и повторного сцепления прицепа с тягачом (для транспортных средств " + "категорий &quot;BE&quot;, &quot;СЕ&quot; и &quot;DE&quot; и подкатегорий &quot;С1Е&quot; и &quot;D1E&quot;, за исключением сочлененных автобусов)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_3.14", "37.1-37.3 приложения N 8 к Административному регламенту ")
            },
            new TableFail
            {
                category = 3, 
                number = "4.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.1", "Не выполнил требования дорожной разметки (кроме разметки 1.1, 1.3, 1.12)"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.1", "приложения N 1 и N 2 к ПДД ")
            },
            new TableFail
            {
                category = 3, 
                number = "4.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.2", "Нарушил правила расположения транспортного средства на проезжей части"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.2", "9.3, 9.4, 9.7-9.10, 2.7, 9.10-9.11, 3.6, 3.16 ПДД, допустил наезд на бордюр ")
            },
            new TableFail
            {
                category = 3, 
                number = "4.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.3", "Двигался без необходимости со слишком малой скоростью, создавая помехи другим транспортным средствам"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.3", "10.5 ПДД ")
            },
            new TableFail
            {
                category = 3, 
                number = "4.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_4.4", "Нарушил правила пользования внешними световыми приборами или звуковым сигналом"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_4.4", "19.1-19.5, 19.8, 19.10 ПДД ")
            },
            new TableFail
            {
                category = 5, 
                number = "5.1",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.1", "Несвоевременно подал сигнал поворота"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.1", "8.2 ПДД,<LineBreak /> - не выключил сигнал указателя поворота по завершении маневра; <LineBreak />- подал (включил) сигнал указателя поворота при начале или в процессе совершения маневра;<LineBreak />" + " - ввел в заблуждение других участников дорожного движения сигналом указателя поворота ")
            },
            new TableFail
            {
                category = 5, 
                number = "5.2",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.2", "Неправильно оценил дорожную обстановку"),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.2", "3.1, 13.6, 13.9, 13.11, 17.1, 18.1, 24.11 ПДД")
            },
            new TableFail
            {
                category = 5, 
                number = "5.3",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.3", "Неуверенно пользовался органами управления транспортного средства, не обеспечивал плавность движения "),
                regulations = Language.Instance.Get("DocumentFailDescriptionBCDE.Regulations_5.3", "- при начале движения допустил резкий старт (рывок, пробуксовка); <LineBreak />" +
                                                     "- резко затормозил при отсутствии необходимости предотвращения дорожно-транспортного происшествия; <LineBreak />" +
                                                     "- не обеспечил плавность движения; <LineBreak />- начал движение, включив не верную передачу; <LineBreak />" +
                                                     "- долго переключал передачу во время движения;<LineBreak />" +
                                                     "- двигался без необходимости со слишком малой скоростью;<LineBreak />" +
                                                     "- был дезориентирован в органах управления;<LineBreak />" +
                                                     "- без необходимости задействовал другие органы управления;<LineBreak />" +
                                                     "- начал движение с включенным стояночным тормозом;<LineBreak />" +
                                                     "- допустил остановку двигателя;<LineBreak />" +
                                                     "- допустил неконтролируемый откат транспортного средства назад на участке подъема без угрозы совершения ДТП")
            },
            new TableFail
            {
                category = 5, 
                number = "5.4",
                failDescription = Language.Instance.Get("DocumentFailDescriptionBCDE.Description_5.4", "Допустил иные нарушения ПДД"),
                regulations = ""
            }
        };

        /// <summary>
        ///     Описание умения управлять транспортным средством 'B', 'C', 'D', 'E'
        /// </summary>
        protected string[] DefaultManagementSkill =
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
            "Прямолинейное движение задним ходом и парковка для погрузки (разгрузки) на погрузочной эстакаде (платформе) " +
                "(для транспортных средств категорий \"С\" и \"СЕ\" и подкатегорий \"С1\" и \"С1Е\")",
            "Сцепление и расцепление или расцепление и повторное сцепление прицепа с тягачом (для транспортных средств категорий " +
                "\"BE\", \"СЕ\" и \"DE\" и подкатегорий \"С1Е\" и \"D1E\", за исключением сочлененных автобусов)",
            "Разворот на перекрестке и вне перекрестка (для транспортных средств категорий \"BE\", \"СЕ\" и \"DE\" и " +
                "подкатегорий \"С1Е\" и \"D1E\" при наличии возможности осуществления разворота)",
            "Остановка для безопасной посадки или высадки пассажиров (для транспортных средств категорий \"D\" и \"DE\" и " +
                "подкатегорий \"D1\" и \"D1E\")"
        };

        /// <summary>
        ///     Описание нарушений 'A'
        /// </summary>
        protected string[] DefaultFailDescriptionA =
        {
            "Не приступил к выполнению упражнения (162.1)",
            "Сбил разметочное оборудование (162.2)",
            "Выехал за границы участков упражнений (162.3)",
            "Пересек линию \"СТОП\" (162.4)",
            "Не пересек контрольную линию (162.5)",
            "Отклонился от заданной траектории движения (162.6)",
            "Допустил остановку двигателя (162.7)",
            "Остановился до линии разметки на расстоянии, превышающем контрольное значение (162.8)",
            "Осуществлял движение задним ходом в случае, если движение задним ходом не предусмотрено (162.9)",
            "Пользоваться телефоном (162.10)",
            "Покинул экзамен (отказался от выполнения упражнения) (162.11)",
            "Воспользовался тормозной системой 2 и более раз (162.12.1)",
            "Превысил время выполнения упражнения \"Прямолинейное движение, экстренное торможение\" (162.12.2)",
            "Превысил время выполнения упражнения \"Скоростное маневрирование\" (162.13.1)",
            "Коснулся ногой (ногами) поверхности площадки (162.13.2)",
            "Допустил опрокидывание транспортного средства (162.13.3)",
            "Не включил нейтральную передачу, не поднял левую руку (162.13.4)"
        };

        /// <summary>
        /// One row of the violation table. Because it is a struct with public fields, copying an
        /// element out of DefaultFailDescriptionBcde into a local gives a separate copy; a change
        /// made to that local does not reach the array, but assigning through an array index does.
        /// </summary>
        public struct TableFail
        {
            /// <summary>
            /// Group code taken from the table above (1, 2, 3 or 5 in the default rows), matching
            /// the leading part of number.
            /// </summary>
            public int category;
            /// <summary>
            /// Kept as text so that "2.1" and "2.10" stay distinct; read as a number, both would
            /// become 2.1.
            /// </summary>
            public string number;
            /// <summary>
            /// Localized description of the violation; the default texts are in Russian.
            /// </summary>
            public string failDescription;
            /// <summary>
            /// Localized references to rule paragraphs; may be empty and may hold literal
            /// "&lt;LineBreak /&gt;" markup between items.
            /// </summary>
            public string regulations;
        }

        #region Формирование документа

        /// <summary>
        ///     Добавить содержимое к экземпляра класса документа для печати
        /// </summary>
        /// <param name="doc"></param>
        public abstract void AppendToDocument(FixedDocument doc);

        /// <summary>
        ///     Возвращает блок "Результат экзамена"
        /// </summary>
        /// <returns>Контейнер WPF</returns>
        protected Panel GetFooterResult()
        {
            // Builds the "exam result" strip: a label cell followed by two mark cells. The 5-unit
            // top margin separates it from the block above when blocks are stacked.
            var Page3 = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // The "<= 3" test keeps adding until there are four rows (indices 0 to 3). Only row 1
            // gets content, but the MinHeight of 20 makes rows 0, 2 and 3 keep 20 units each even
            // while empty, so the strip is at least 80 units tall with padding around the cells.
            // The column loop stops at exactly three columns, which share the width as default
            // star columns.
            while (Page3.RowDefinitions.Count <= 3) Page3.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto,
                MinHeight = 20
            });
            while (Page3.ColumnDefinitions.Count < 3) Page3.ColumnDefinitions.Add(new ColumnDefinition());
            // Caps the label column at 700 units, so it can grow to seven times the width of each
            // mark column.
            Page3.ColumnDefinitions[0].MaxWidth = 700;
            // Caps the "passed" mark column at 100 units.
            Page3.ColumnDefinitions[1].MaxWidth = 100;
            // Caps the "not passed" mark column at 100 units; on a page wider than 900 units, the
            // three caps together leave the extra width outside the cells.
            Page3.ColumnDefinitions[2].MaxWidth = 100;

            // GetNewBorder makes a bordered cell whose Child is a TextBlock; GetInspectorComment
            // depends on that when it casts Child. The label goes in row 1, column 0.
            var DataPanel = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExamResult111", "Результат экзамена"));
            // The attached Grid.Row and Grid.Column values below may be set after the child is
            // added; Grid reads them when it lays out.
            Page3.Children.Add(DataPanel);
            // Row 1, so the empty rows 0, 2 and 3 add spacing above and below.
            Grid.SetRow(DataPanel, 1);
            // Column 0 is the wide label column.
            Grid.SetColumn(DataPanel, 0);

            // The variable is reassigned to a new cell; the previous cell is already in Children
            // and stays there.
            DataPanel = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.PassExam", "СДАН"));
            // Added into the same row as the label.
            Page3.Children.Add(DataPanel);
            // Row 1, level with the label.
            Grid.SetRow(DataPanel, 1);
            // Column 1 holds the "passed" mark cell.
            Grid.SetColumn(DataPanel, 1);

            // Third cell: the "not passed" mark.
            DataPanel = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.NoPassExam", "НЕ СДАН"));
            // Added last, so it becomes the final child of the grid.
            Page3.Children.Add(DataPanel);
            // Row 1, level with the other two cells.
            Grid.SetRow(DataPanel, 1);
            // Column 2, the last of the three columns.
            Grid.SetColumn(DataPanel, 2);

            // Returned as a Panel; the caller decides where it goes in the page.
            return Page3;
        }

        /// <summary>
        ///     Возвращает блок "Комментарий экзаменатора о допущенных ошибках (нарушениях)"
        /// </summary>
        /// <returns>Контейнер WPF</returns>
        protected Panel GetInspectorComment()
        {
            // Builds a tall bordered box headed by the examiner comment caption, with the body of
            // the box left empty.
            var Page3 = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // "<= 21" gives 22 rows, each at least 20 units. The border spans rows 0 to 19, so it
            // is at least 20 × 20 = 400 units tall. Rows 20 and 21 stay empty and add 40 more
            // units below it, 440 in total. A single column fills the width.
            while (Page3.RowDefinitions.Count <= 21) Page3.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto,
                MinHeight = 20
            });
            while (Page3.ColumnDefinitions.Count < 1) Page3.ColumnDefinitions.Add(new ColumnDefinition());

            // The heading text carries its own section number "6.". The three casts that follow
            // assume the border's Child is a TextBlock and would throw InvalidCastException
            // otherwise. They add a 5-unit margin and pin the text to the top left, so it sits at
            // the start of the box rather than centred in the 400-unit height.
            var DataPanel = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExaminerIsComment", "6. Комментарий экзаменатора о допущенных ошибках (нарушениях)"));
            ((TextBlock)DataPanel.Child).Margin = new Thickness(5);
            ((TextBlock)DataPanel.Child).TextAlignment = TextAlignment.Left;
            ((TextBlock)DataPanel.Child).VerticalAlignment = VerticalAlignment.Top;
            // Added before its grid position is set; the order does not change the layout.
            Page3.Children.Add(DataPanel);
            // Starts at the first row so the box begins at the top of the block.
            Grid.SetRow(DataPanel, 0);
            // The only column.
            Grid.SetColumn(DataPanel, 0);
            // Spanning 20 rows stretches the border over their combined minimum height; a span of
            // 1 would shrink the box to a single 20-unit row.
            Grid.SetRowSpan(DataPanel, 20);

            // The grid keeps its two trailing empty rows as bottom spacing.
            return Page3;
        }

        /// <summary>
        ///     Возвращает блок "С результатом экзамена ознакомлен"
        /// </summary>
        /// <returns>Контейнер WPF</returns>
        protected Panel GetFooterStudent(ExamArchive examArchive)
        {
            // Lays out the candidate acknowledgement line: a caption on the left, a blank
            // signature line and a line holding the candidate's short name.
            var Page3 = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // Four Auto rows with no MinHeight; only row 0 is used, since no child sets a row. The
            // empty rows 1 to 3 therefore collapse to zero height, unlike the rows in
            // GetFooterResult. There are three default star columns.
            while (Page3.RowDefinitions.Count <= 3) Page3.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            while (Page3.ColumnDefinitions.Count < 3) Page3.ColumnDefinitions.Add(new ColumnDefinition());

            // Despite its name, this holds a string, the candidate's short display name taken from
            // the archive record. It is passed as the content of the name signature line below.
            var DataPanel1 = examArchive.StudentDisplayShortName;

            // The "\n" in the default text breaks the caption onto two lines. The block is styled
            // at size 14 and aligned to the top left, both as an element and as text.
            var DataPanel = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliarNew", "Кандидат в водители \n(с результатом экзамена ознакомлен)"));
            // Size 14 for the caption.
            DataPanel.FontSize = 14;
            // Top alignment keeps the caption level with the top of the signature lines in the
            // same row.
            DataPanel.VerticalAlignment = VerticalAlignment.Top;
            // Left alignment keeps the caption from stretching over the whole span.
            DataPanel.HorizontalAlignment = HorizontalAlignment.Left;
            // The default text has two lines, so the caption needs its lines aligned to the left.
            DataPanel.TextAlignment = TextAlignment.Left;
            // With no Grid.Row set, the caption sits in row 0.
            Page3.Children.Add(DataPanel);
            // Spanning columns 0 and 1 means the caption shares column 1 with the signature line
            // added next; its top-left alignment places it at the start of that span.
            Grid.SetColumnSpan(DataPanel, 2);

            // GetPanelSignature takes a caption and a content string. Empty content leaves the
            // signature line blank.
            var DataPanel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
            // Row 0 by default, next to the caption.
            Page3.Children.Add(DataPanel2);
            // Column 1, the middle column.
            Grid.SetColumn(DataPanel2, 1);

            // Same helper, filled with the candidate's short name. The variable is reused and the
            // first signature panel stays in Children.
            DataPanel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudentNew", "(инициалы, фамилия)"), DataPanel1);
            // The 10-unit left margin keeps the name line apart from the signature line in the
            // column before it.
            DataPanel2.Margin = new Thickness(10, 0, 0, 0);
            // Added to row 0 with the others.
            Page3.Children.Add(DataPanel2);
            // Column 2, the right-most column.
            Grid.SetColumn(DataPanel2, 2);

            // Row 0 is the only visible row of the returned grid.
            return Page3;
        }

        /// <summary>
        ///     Возвращает блок "Экзаменатор"
        /// </summary>
        /// <param name="examArchive">Выбранная карточка экзамена</param>
        /// <returns>Контейнер WPF</returns>
        protected Panel GetFooterInspector(ExamArchive examArchive, bool fillInspectorFio)
        {
            // Same three-column layout as GetFooterStudent, with the examiner's caption and lines.
            // The name line is filled only when fillInspectorFio is true.
            var Page3 = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // Four Auto rows without MinHeight; only row 0 is used, so the other rows collapse to
            // zero height.
            while (Page3.RowDefinitions.Count <= 3) Page3.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            while (Page3.ColumnDefinitions.Count < 3) Page3.ColumnDefinitions.Add(new ColumnDefinition());

            // Caption for the examiner block, sized and aligned like the candidate caption.
            var DataPanel = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            // Size 14, matching the candidate footer.
            DataPanel.FontSize = 14;
            // Top alignment keeps the caption level with the tops of the signature lines.
            DataPanel.VerticalAlignment = VerticalAlignment.Top;
            // Left alignment keeps the caption at the start of its span.
            DataPanel.HorizontalAlignment = HorizontalAlignment.Left;
            // Goes in row 0 by default.
            Page3.Children.Add(DataPanel);
            // Like the candidate caption, it spans columns 0 and 1 and shares column 1 with the
            // signature line.
            Grid.SetColumnSpan(DataPanel, 2);

            // Blank signature line for the examiner.
            var DataPanel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
            // Added next to the caption in row 0.
            Page3.Children.Add(DataPanel2);
            // Middle column.
            Grid.SetColumn(DataPanel2, 1);

            // Stays empty when fillInspectorFio is false, so the name line prints blank.
            var DataPanel1 = "";
            // Builds "Surname F. M.", e.g. "Smith", "John", "Paul" gives "Smith J. P.". The middle
            // initial goes through string.IsNullOrEmpty because Substring(0, 1) would throw on an
            // empty or null string; with no middle name the result is "Smith J. " with a trailing
            // space. A null last name interpolates as empty text. The first initial goes through
            // SubstringSafe.
            if (fillInspectorFio)
                DataPanel1 = $"{examArchive.InspLastName} " +
                             $"{examArchive.InspFirstName.SubstringSafe(0, 1)}. " +
                             $"{(!string.IsNullOrEmpty(examArchive.InspMidName) ? examArchive.InspMidName.Substring(0, 1) + "." : "")}";

            // Reuses the same resource key as the candidate's name caption, so both footers print
            // the same "(initials, surname)" caption.
            DataPanel2 = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudentNew", "(инициалы, фамилия)"), DataPanel1);
            // The 10-unit left margin matches the candidate footer.
            DataPanel2.Margin = new Thickness(10, 0, 0, 0);
            // Added into row 0 with the caption and the signature line.
            Page3.Children.Add(DataPanel2);
            // Right-most column, as in the candidate footer.
            Grid.SetColumn(DataPanel2, 2);

            // The examiner footer grid is returned as a Panel.
            return Page3;
        }

        /// <summary>
        ///     Возвращает верхний блок "Категория транспортного средства..."
        /// </summary>
        /// <param name="examArchive">Выбранная карточка экзамена</param>
        /// <returns>Контейнер WPF</returns>
        protected Panel GetHeaderTable(ExamArchive examArchive)
        {
            // Builds the form header as a two-column table. The left column holds date, time and
            // candidate data; the right holds category, transmission and vehicle data. Only
            // category, surname, first name, middle name and birth date come from examArchive;
            // every other field gets empty content.
            var Page3 = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // "<= 12" gives 13 Auto rows. Content uses rows 1 to 9, so rows 0 and 10 to 12 stay
            // empty and collapse to zero height. The two columns share the width equally.
            while (Page3.RowDefinitions.Count <= 12) Page3.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            while (Page3.ColumnDefinitions.Count < 2) Page3.ColumnDefinitions.Add(new ColumnDefinition());

            // GetPanelTitle_Content takes a title, a content string and a note. Here the content
            // is empty, so the date field prints blank.
            var DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfTheNew", "Дата"), "", "");
            // Added before its position is set; the order does not affect layout.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 1 is the first used row.
            Grid.SetRow(DataPanel2, 1);

            // The category text is looked up in Database.StudentCategories by the record's
            // Category value.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategoryShortNew", "Категория транспортного средства"), Database.StudentCategories[examArchive.Category], "");
            // Category goes in the right column, level with the date.
            Page3.Children.Add(DataPanel2);
            // Right column.
            Grid.SetColumn(DataPanel2, 1);
            // Row 1, next to the date.
            Grid.SetRow(DataPanel2, 1);

            // Time field, also left blank.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportTime", "Время"), "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 2, below the date.
            Grid.SetRow(DataPanel2, 2);

            // Transmission type is not taken from examArchive and prints blank.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportTransmissionType", "Тип трансмиссии"), "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Right column.
            Grid.SetColumn(DataPanel2, 1);
            // Row 2, next to the time.
            Grid.SetRow(DataPanel2, 2);

            // The location field gets a full-width row.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLocation", "Место проведения"), "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Starts at the left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 3.
            Grid.SetRow(DataPanel2, 3);
            // Spans both columns, so the location field uses the whole width.
            Grid.SetColumnSpan(DataPanel2, 2);

            // Bold heading for the candidate data that follows in the left column, rows 5 to 8.
            var DataPanel = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportDriverCandidate", "Кандидат в водители"));
            // Size 14, like the footer captions.
            DataPanel.FontSize = 14;
            // Bold marks it as a section heading rather than a field.
            DataPanel.FontWeight = FontWeights.Bold;
            // Added to the header grid.
            Page3.Children.Add(DataPanel);
            // Left column, above the candidate fields.
            Grid.SetColumn(DataPanel, 0);
            // Row 4 holds both section headings.
            Grid.SetRow(DataPanel, 4);

            // Matching bold heading for the vehicle data in the right column, rows 5 to 7.
            DataPanel = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTransportVehicle", "Транспортное средство"));
            // Same size as the candidate heading.
            DataPanel.FontSize = 14;
            // Bold, like the candidate heading.
            DataPanel.FontWeight = FontWeights.Bold;
            // Added to the header grid.
            Page3.Children.Add(DataPanel);
            // Right column, above the vehicle fields.
            Grid.SetColumn(DataPanel, 1);
            // Same row 4 as the candidate heading.
            Grid.SetRow(DataPanel, 4);

            // Surname from the archive record, paired in row 5 with the blank vehicle brand field.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastNameNew", "Фамилия:"), examArchive.LastName, "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 5.
            Grid.SetRow(DataPanel2, 5);

            // Vehicle brand prints blank.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCarBrandNew", "Марка:"), "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Right column.
            Grid.SetColumn(DataPanel2, 1);
            // Row 5, next to the surname.
            Grid.SetRow(DataPanel2, 5);

            // First name from the archive record, in row 6.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstNameNew", "Имя:"), examArchive.FirstName, "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 6.
            Grid.SetRow(DataPanel2, 6);

            // Vehicle model prints blank.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportModelNew", "Модель:"), "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Right column.
            Grid.SetColumn(DataPanel2, 1);
            // Row 6, next to the first name.
            Grid.SetRow(DataPanel2, 6);

            // Middle name from the record. The third argument passes the "(if any)" note as the
            // panel's note text.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleNameNew", "Отчество:"), examArchive.MidName, Language.Instance.Get("PrintForm.ReportIfAvailable", "(при наличии)"));
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 7.
            Grid.SetRow(DataPanel2, 7);

            // The title breaks over two lines with "\n", and the content " \n" gives the value a
            // second line as well. The next line casts the panel's first child to TextBlock and
            // left-aligns the two-line title.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportRegistrationNumberNew", "Государственный \nрегистрационный номер:"), " \n", "");
            ((TextBlock)DataPanel2.Children[0]).TextAlignment = TextAlignment.Left;
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Right column.
            Grid.SetColumn(DataPanel2, 1);
            // Row 7, next to the middle name.
            Grid.SetRow(DataPanel2, 7);

            // Birthday is nullable: a missing date gives empty text instead of throwing. A present
            // one is formatted as a short date in the current culture.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthdayNew", "Дата рождения:"), examArchive.Birthday?.ToShortDateString() ?? "", "");
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 8, the last candidate row.
            Grid.SetRow(DataPanel2, 8);

            // The examiner field has empty content. Its note lists what should go there, and it is
            // placed on a full-width row.
            DataPanel2 = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), "", Language.Instance.Get("PrintForm.InspectorDataShortNew", "(должность, подразделение, специальное звание, инициалы, фамилия)"));
            // Added to the header grid.
            Page3.Children.Add(DataPanel2);
            // Starts at the left column.
            Grid.SetColumn(DataPanel2, 0);
            // Row 9, the last used row of the header.
            Grid.SetRow(DataPanel2, 9);
            // Spans both columns, like the location field.
            Grid.SetColumnSpan(DataPanel2, 2);

            // The trailing rows 10 to 12 are empty and collapse, so the header ends at the
            // examiner field.
            return Page3;
        }

        #endregion Формирование документа
    }
}
