/*
 * Read access to the Gims content catalogue, organised as sections, subsections, theme packs and
 * themes, with questions fetched by theme or by id. Methods look items up by name or Guid and walk
 * the hierarchy both ways: down from a section to its subsections or themes, and up from a theme
 * or question to its subsection or section.
 */
using System;
using System.Collections.Generic;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Service
{
    public interface IGimsCatalogizer
    {
        Group GetSection(string name);
        IEnumerable<Group> GetSections();
        IEnumerable<Group> GetOutdatedSections();
        Group GetSectionByThemeId(Guid themeId);
        Group GetSectionBySubsectionId(Guid subsectionId);
        IEnumerable<Group> GetSubsections(Guid sectionId);
        IEnumerable<Group> GetSubsectionsByQuestionIdList(IList<Guid> questionIdList);
        Group GetSubsectionsByQuestionId(Guid questionId);
        Group GetSubsectionById(Guid subsectionId);
        IEnumerable<Guid?> GetSubsectionIdsByName(string subsectionName);
        Group GetSubsectionByThemeId(Guid themeId);
        IEnumerable<Group> GetThemePacks(Guid id);
        IEnumerable<LeafGroup> GetThemes(Guid id);
        IEnumerable<LeafGroup> GetThemes(IEnumerable<Guid> idList);
        LeafGroup GetThemeById(Guid themeId);
        IEnumerable<Question> GetQuestionsByIdList(IEnumerable<Guid> ids);
        IEnumerable<Question> GetQuestionsByThemeIdList(List<Guid> themeIds);
    }
}
