/*
 * Selects the regular exam template class that matches an archive entry's document regulation. It
 * builds that class through the Catel type factory, passing the entry and the child element's size
 * to its constructor.
 */
using System;
using System.Collections.Generic;
using Catel.IoC;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
    internal class DocumentExamSelfMovingMashinesRegularTemplateFactory
    {
        private readonly ITypeFactory m_typeFactory;

        public DocumentExamSelfMovingMashinesRegularTemplateFactory(ITypeFactory typeFactory)
        {
            m_typeFactory = typeFactory;
        }

        /// <summary>
        /// Each regulation maps to exactly one concrete template type. A regulation without an
        /// entry here makes the indexer in the create method throw KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<DocumentRegulation, Type> m_regulationToTemplateDictionary = new Dictionary<DocumentRegulation, Type>
        {
            { DocumentRegulation.EJuly1999, typeof(DocumentExamSelfMovingMashinesRegularTemplateJuly1999) },
            { DocumentRegulation.ESeptember2022, typeof(DocumentExamSelfMovingMashinesRegularTemplateSeptember2022) }
        };

        /// <param name="width">ширина дочернего элемента</param>
        /// <param name="height">высота дочернего элемента</param>
        public DocumentExamSelfMovingMashinesRegularTemplateBase CreateDocumentExamSelfMovingMashinesRegularTemplate(ExamArchiveEntry examArchive, double width, double height)
        {
            // The archive entry, width and height fill the matching constructor parameters, and
            // the container resolves any others. The as-cast yields null instead of throwing if
            // the created object is not a template base.
            return m_typeFactory.CreateInstanceWithParametersAndAutoCompletion(m_regulationToTemplateDictionary[examArchive.DocumentRegulation], examArchive, width, height) as DocumentExamSelfMovingMashinesRegularTemplateBase;
        }
    }
}
