/*
 * Loads a four-level group catalogue once, at construction. The levels are sections under a named
 * root, their subsections, the theme packs inside those, and the leaf themes inside the packs. A
 * parallel outdated branch starts from the catalogue service's outdated list. Most lookups walk
 * these cached collections by matching child id lists, trying the current branch first and the
 * outdated branch second. Some methods refetch groups by id from the catalogue service. Question
 * queries go to the question service with ids gathered from themes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel;
using Dorleria.Toolkit.Extensions;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;

namespace Dorleria.NetExam.Service
{
    public class GimsCatalogizer : IGimsCatalogizer
    {
        private readonly DbQuestionService m_questionService;
        private readonly DbCatalogizerService m_catalogizerService;
        /// <summary>
        /// Cached levels of the hierarchy; each one is filled from the child ids of the level
        /// above, and the outdated fields mirror the current ones.
        /// </summary>
        protected internal Group                       m_rootGroup;
        protected internal IReadOnlyCollection<Group>  m_sectionsGroup;
        protected internal IReadOnlyCollection<Group>  m_outdatedSectionsGroup;
        protected internal IReadOnlyCollection<Group>  m_subsectionsGroup;
        protected internal IReadOnlyCollection<Group>  m_outdatedSubectionsGroup;
        protected internal IReadOnlyCollection<Group>  m_themePacksGroup;
        protected internal IReadOnlyCollection<Group>  m_outdatedThemePacksGroup;

        /// <summary>
        /// Uses the fixed default root group name.
        /// </summary>
        public GimsCatalogizer(DbQuestionService questionService, DbCatalogizerService catalogizerService)
            : this(questionService, catalogizerService, "Экзамен. ГИМС.")
        {
        }

        public GimsCatalogizer(DbQuestionService questionService, DbCatalogizerService catalogizerService, string rootGroupName)
        {
            m_questionService   = questionService;
            m_catalogizerService = catalogizerService;

            // Order matters: each level below is built from the ChildGroups ids of the field
            // assigned just before it, so reordering would read a still-null field. The lists are
            // materialized here once, so the cached lookups never see groups added to the store
            // later.
            m_rootGroup           = m_catalogizerService.GetGroupByName(rootGroupName);
            m_sectionsGroup       = m_catalogizerService.GetGroupsByIdList(m_rootGroup.ChildGroups).ToList().AsReadOnly();
            // Outdated sections are not children of the root; they come from the service's own
            // outdated list.
            m_outdatedSectionsGroup = m_catalogizerService.GetOutdatedGroups().ToList().AsReadOnly();
            m_subsectionsGroup      =
                m_catalogizerService.GetGroupsByIdList(m_sectionsGroup.SelectMany(g => g.ChildGroups)
                                                                      .ToList()).ToList().AsReadOnly();
            m_outdatedSubectionsGroup = m_catalogizerService.GetGroupsByIdList(m_outdatedSectionsGroup
                                                             .SelectMany(g => g.ChildGroups)
                                                             .ToList()).ToList().AsReadOnly();

            m_themePacksGroup =
                m_catalogizerService.GetGroupsByIdList(m_subsectionsGroup.SelectMany(g => g.ChildGroups).ToList()).ToList().AsReadOnly();
            m_outdatedThemePacksGroup =
                m_catalogizerService.GetGroupsByIdList(m_outdatedSubectionsGroup.SelectMany(g => g.ChildGroups).ToList())
                                 .ToList().AsReadOnly();
        }

        public Group GetSection(string name)
        {
            // Exact, case-sensitive name match on current sections only; the argument check throws
            // when nothing matches.
            var section = m_sectionsGroup.FirstOrDefault(g => g.Name == name);
            Argument.IsNotNull(() => section);
            return section;
        }

        public IEnumerable<Group> GetSections()
        {
            return m_sectionsGroup;
        }

        public IEnumerable<Group> GetOutdatedSections()
        {
            return m_outdatedSectionsGroup;
        }

        public Group GetSectionByThemeId(Guid themeId)
        {
            // Walks the current branch first, and only when that yields null walks the outdated
            // branch.
            return GetSectionByThemeId(themeId, m_themePacksGroup, m_subsectionsGroup, m_sectionsGroup) ??
                   GetSectionByThemeId(themeId, m_outdatedThemePacksGroup, m_outdatedSubectionsGroup,
                                       m_outdatedSectionsGroup);
        }

        public Group GetSectionBySubsectionId(Guid subsectionId)
        {
            // Matches by id in each section's child list, so no subsection group has to be loaded.
            return m_sectionsGroup.FirstOrDefault(section => section.ChildGroups.Contains(subsectionId))
                   ?? m_outdatedSectionsGroup.FirstOrDefault(section => section.ChildGroups.Contains(subsectionId));
        }

        public IEnumerable<Group> GetSubsections(Guid sectionId)
        {
            var section = m_sectionsGroup.FirstOrDefault(g => g.StableId == sectionId);
            Argument.IsNotNull(() => section);
            if (section != null)
            {
                // Returns groups freshly fetched from the service rather than the cached
                // subsection list.
                return m_catalogizerService.GetGroupsByIdList(section.ChildGroups);
            }
            return new List<Group>();
        }

        public IEnumerable<Group> GetSubsectionsByQuestionIdList(IList<Guid> questionIdList)
        {
            // The current result is materialized to test for any hit, while the outdated query
            // stays lazy and only runs if the caller enumerates it. There is one entry per
            // matching theme, so a subsection repeats when several of its themes match.
            var subsectionMainList =
                GetSubsectionsByThemePacksAndQuestions(m_themePacksGroup, questionIdList).ToList();
            var subsectionOldList = GetSubsectionsByThemePacksAndQuestions(m_outdatedThemePacksGroup, questionIdList);

            if (subsectionMainList.Any())
            {
                return subsectionMainList;
            }
            return subsectionOldList;
        }

        public Group GetSubsectionsByQuestionId(Guid questionId)
        {
            // Only current theme packs are searched, and each theme is loaded with a separate
            // service call until the first theme holding the question is found.
            return m_themePacksGroup.SelectMany(g => g.ChildLeafGroups).Select(GetThemeById).FirstOrDefault(
                                theme => theme != null && theme.QuestionList.Contains(questionId))
                .Return(theme => GetSubsectionByThemeId(theme.StableId), (Group)null);
        }

        public Group GetSubsectionById(Guid subsectionId)
        {
            // The id is not checked against the cached subsection lists.
            return m_catalogizerService.GetGroupsByIdList(new List<Guid>{subsectionId}).FirstOrDefault();
        }

        public Group GetSubsectionByName(string subsectionName)
        {
            // Candidate ids come from the cached current sections, but the groups are refetched,
            // and the first exact name match wins.
            var subsectionIdList = GetSections().SelectMany(section => section.ChildGroups).ToList();
            return m_catalogizerService.GetGroupsByIdList(subsectionIdList).FirstOrDefault(group => @group.Name == subsectionName);
        }

        public Group GetOutdatedSubsectionByName(string subsectionName)
        {
            var subsectionIdList = GetOutdatedSections().SelectMany(section => section.ChildGroups).ToList();
            return m_catalogizerService.GetGroupsByIdList(subsectionIdList).FirstOrDefault(group => @group.Name == subsectionName);
        }

        public IEnumerable<Guid?> GetSubsectionIdsByName(string subsectionName)
        {
            // Always holds two entries, the current id first and the outdated id second, each null
            // when not found; a name present only in the current branch gives [id, null].
            return new List<Guid?>
                   {
                       GetSubsectionByName(subsectionName)
                           ?.StableId,
                       GetOutdatedSubsectionByName(subsectionName)
                           ?.StableId
                   };
        }

        public Group GetSubsectionByThemeId(Guid themeId)
        {
            // When a current pack holds the theme, the answer comes from current subsections only,
            // even if that lookup is null; the outdated branch is tried only when no current pack
            // contains the theme.
            Group pack = m_themePacksGroup.FirstOrDefault(themePack => themePack.ChildLeafGroups.Contains(themeId));
            if (pack != null)
            {
                return m_subsectionsGroup.FirstOrDefault(subsection =>
                    subsection.ChildGroups.Contains(pack.StableId));
            }

            Group outdatedPack =
                m_outdatedThemePacksGroup.FirstOrDefault(themePack => themePack.ChildLeafGroups.Contains(themeId));
            if (outdatedPack == null)
            {
                return null;
            }

            return m_outdatedSubectionsGroup.FirstOrDefault(subsection => subsection.ChildGroups.Contains(outdatedPack.StableId));
        }

        public IEnumerable<Group> GetThemePacks(Guid id)
        {
            // Only current subsections are accepted; the argument check throws for any other id,
            // outdated ones included.
            Group subsection = m_subsectionsGroup.FirstOrDefault(g => g.StableId == id);
            Argument.IsNotNull(() => subsection);
            if (subsection == null) return new List<Group>();
            // Cached packs not listed in the subsection are dropped, and so are listed ids missing
            // from the cache; the remaining packs are refetched from the service.
            var themeIds = m_themePacksGroup.Where(tp => subsection.ChildGroups.Contains(tp.StableId)).Select(g => g.StableId).ToList();
            return m_catalogizerService.GetGroupsByIdList(themeIds);
        }

        public IEnumerable<LeafGroup> GetThemes(Guid id)
        {
            Group subsection = m_subsectionsGroup.FirstOrDefault(g => g.StableId == id);
            Argument.IsNotNull(() => subsection);
            if (subsection == null) return new List<LeafGroup>();
           // Flattens the leaf theme ids of every cached pack in the subsection, then loads those
           // themes in one service call.
           var themeIds = m_themePacksGroup.Where(tp => subsection.ChildGroups.Contains(tp.StableId))
                                           .SelectMany(l => l.ChildLeafGroups).ToList();

            return m_catalogizerService.GetLeafGroupByIds(themeIds);
        }

        public IEnumerable<LeafGroup> GetThemes(IEnumerable<Guid> idList)
        {
            var themesList = new List<LeafGroup>();
            // Themes are appended in input order, so a repeated id adds its themes twice, and an
            // id that is not a current subsection makes the argument check throw partway through.
            foreach (var id in idList)
            {
                var subsection = m_subsectionsGroup.FirstOrDefault(g => g.StableId == id);
                Argument.IsNotNull(() => subsection);
                if (subsection != null)
                {
                    var themeIds = m_themePacksGroup.Where(tp => subsection.ChildGroups.Contains(tp.StableId))
                                                   .SelectMany(l => l.ChildLeafGroups).ToList();
                    themesList.AddRange(m_catalogizerService.GetLeafGroupByIds(themeIds));
                }
            }
            return themesList;
        }

        public LeafGroup GetThemeById(Guid themeId)
        {
            // One service call per theme, which the scanning methods pay once for each theme they
            // visit.
            return m_catalogizerService.GetLeafGroupByIds(new List<Guid>{themeId}).FirstOrDefault();
        }

        public IEnumerable<Question> GetQuestionsByIdList(IEnumerable<Guid> ids)
        {
            return m_questionService.GetQuestionsByIdList(ids);
        }

        public IEnumerable<Question> GetQuestionsByThemeIdList(List<Guid> themeIds)
        {
            var themes = m_catalogizerService.GetLeafGroupByIds(themeIds);
            Argument.IsNotNull(() => themes);
            if (themes == null) return new List<Question>();
            // Question ids from all themes are concatenated lazily and passed to the question
            // service in a single call.
            var ids = themes.SelectMany(t => t.QuestionList);
            return m_questionService.GetQuestionsByIdList(ids);
        }

        private IEnumerable<Group> GetSubsectionsByThemePacksAndQuestions(IEnumerable<Group> themePacks, IEnumerable<Guid> questionIdList)
        {
            // Loads every theme of the given packs one at a time and keeps those holding any
            // requested question. Each kept theme maps to its subsection through the full
            // current-then-outdated lookup, so an entry is null when no subsection owns the
            // theme's pack.
            return themePacks.SelectMany(themePack => themePack.ChildLeafGroups).Select(GetThemeById)
                .Where(theme => theme != null && theme.QuestionList.Any(questionIdList.Contains))
                .Select(theme => {
                    return GetSubsectionByThemeId(theme.StableId);
                });
        }

        private Group GetSectionByThemeId(Guid themeId, IEnumerable<Group> themePacksGroup, IEnumerable<Group> subsectionList, IEnumerable<Group> sectionsGroup)
        {
            // Walks from theme to pack to subsection to section within one branch and returns null
            // at the first missing link; for a theme in pack P, the result is the section whose
            // children include the subsection that lists P.
            Group pack = themePacksGroup.FirstOrDefault(themePack => themePack.ChildLeafGroups.Contains(themeId));
            if (pack == null)
            {
                return null;
            }

            Group subsectionsGroup =
                subsectionList.FirstOrDefault(subsection => subsection.ChildGroups.Contains(pack.StableId));
            if (subsectionsGroup != null)
            {
                return sectionsGroup.FirstOrDefault(section =>
                                                       section.ChildGroups.Contains(subsectionsGroup.StableId));
            }
            return null;
        }
    }
}
