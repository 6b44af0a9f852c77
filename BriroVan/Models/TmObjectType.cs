/*
 * Gives each kind of BriroVan object a fixed integer code, and on some members uses
 * AllowedPasteType and AllowedDropType attributes to list other object types for paste and drop.
 * Every member has an explicit value, so moving declarations does not change any number. The
 * values are neither contiguous nor kept in ascending order. The attribute data can be read only
 * by reflection over the enum's fields, and nothing in this file acts on it.
 */
namespace BriroVan.Models
{
    /// <summary>
    /// Backed by int, the default underlying type, which holds every value here up to 15037;
    /// Enum.IsDefined separates named values from arbitrary casts.
    /// </summary>
    public enum TmObjectType
    {
        /// <summary>
        /// None is 0, so default(TmObjectType) and any zeroed field read as None. Casting an int
        /// with no member, such as 21 in the gap between TeamStoreWorkpaper and TeamStoreFolder,
        /// still gives a TmObjectType, just one with no name.
        /// </summary>
        None = 0,
        ScheduleFolder = 1,
        Issue = 2,
        Program = 3,
        Procedure = 4,
        Workpaper = 5,
        Note = 6,
        Project = 7,
        Report = 8,
        Bookmark = 9,
        CoachingNote = 10,
        Schedule = 11,
        TRAssessment = 12,
        TRWorkbook = 13,
        EWPFixedForm = 14,
        Link = 15,
        User = 16,
        Plan = 17,
        ObjectType = 18,
        TeamStoreProcedure = 19,
        TeamStoreWorkpaper = 20,
        TeamStoreFolder = 22,
        TeamStoreProgram = 23,
        TeamStoreRisk = 24,
        TeamStoreControl = 25,
        TeamStoreObjective = 26,
        TeamRiskRisk = 27,
        TeamRiskControl = 28,
        TeamRiskObjective = 29,
        SelfAssessmentTemplate = 30,
        EWPRisk = 31,
        EWPControl = 32,
        EWPProjectEntity = 33,
        Recommendation = 34,
        TeamStoreRecommendation = 35,
        OrgHierarchy = 36,
        TEExpenseCapture = 37,
        NGRiskBase = 40,
        NGControlBase = 41,
        /// <summary>
        /// An attribute argument may name a member declared further down, such as NGWorkpaper = 90,
        /// because enum members are compile-time constants. NGIssue lists five paste types but only
        /// one drop type, itself passed true; unlike NGRisk and the members shaped like it, its
        /// paste list is not its drop list minus itself.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGWorkpaper)]
        [AllowedPasteType(TmObjectType.NGProcedure)]
        [AllowedPasteType(TmObjectType.NGControl)]
        [AllowedPasteType(TmObjectType.NGStrategicRisk)]
        [AllowedPasteType(TmObjectType.NGRisk)]
        [AllowedDropType(TmObjectType.NGIssue, true)]
        NGIssue = 43,
        NGProcedureBase = 44,
        /// <summary>
        /// The same attribute is applied several times to one member, which compiles only if each
        /// attribute class permits multiple use. The drop list here is the paste list plus NGRisk
        /// itself, and that self entry is the only one passed true.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedPasteType(TmObjectType.NGObjective)]
        [AllowedPasteType(TmObjectType.NGStrategicRisk)]
        [AllowedPasteType(TmObjectType.NGControl)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, false)]
        [AllowedDropType(TmObjectType.NGStrategicRisk, false)]
        [AllowedDropType(TmObjectType.NGControl, false)]
        [AllowedDropType(TmObjectType.NGRisk, true)]
        NGRisk = 45,
        /// <summary>
        /// Same shape as NGRisk with the two swapped: NGRisk joins both lists, and NGControl itself
        /// is the single true drop entry, so NGRisk and NGControl each list the other.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedPasteType(TmObjectType.NGObjective)]
        [AllowedPasteType(TmObjectType.NGStrategicRisk)]
        [AllowedPasteType(TmObjectType.NGRisk)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, false)]
        [AllowedDropType(TmObjectType.NGStrategicRisk, false)]
        [AllowedDropType(TmObjectType.NGRisk, false)]
        [AllowedDropType(TmObjectType.NGControl, true)]
        NGControl = 46,
        /// <summary>
        /// Lists both NGRisk and NGControl on top of the shared entries. Among the attributed
        /// members, NGProcedure is named only here as a true drop, in NGWorkpaper's lists and in
        /// NGIssue's paste list, so adding a type at this level means editing each of those places.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedPasteType(TmObjectType.NGObjective)]
        [AllowedPasteType(TmObjectType.NGStrategicRisk)]
        [AllowedPasteType(TmObjectType.NGRisk)]
        [AllowedPasteType(TmObjectType.NGControl)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, false)]
        [AllowedDropType(TmObjectType.NGStrategicRisk, false)]
        [AllowedDropType(TmObjectType.NGRisk, false)]
        [AllowedDropType(TmObjectType.NGControl, false)]
        [AllowedDropType(TmObjectType.NGProcedure, true)]
        NGProcedure = 48,
        NGSecurityGroup = 49,
        [AllowedPasteType(TmObjectType.NGIssue)]
        [AllowedDropType(TmObjectType.NGRecommendation, true)]
        NGRecommendation = 50,
        NGAssessment = 51,
        TeamStoreCabinet = 52,
        NGAssessmentCertification = 53,
        NGAssessmentCertSignoff = 54,
        NGDimension = 55,
        NGDimensionVersion = 56,
        Attachment = 57,
        NGAssessmentCertLevel = 58,
        TMSetting = 60,
        TSAuthorizationRule = 61,
        TEAuthorizationRule = 62,
        TeamStoreSurvey = 65,
        TeamStoreQuestion = 66,
        TeamStoreQuestionAnswerChoice = 67,
        TeamStoreQuestionGroup = 68,
        NGSelfAssessment = 69,
        TeamStoreSurveyItem = 70,
        NGSurvey = 71,
        NGSurveyQuestion = 72,
        NGSurveyQuestionGroup = 73,
        NGSelfAssessmentItem = 74,
        NGObjectiveBase = 75,
        /// <summary>
        /// The smallest self-accepting set: NGProject, NGFolder and DimensionNode for paste and as
        /// false drops, plus NGObjective itself as the true drop.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, true)]
        NGObjective = 76,
        NGProject = 81,
        NGScoreVariable = 82,
        NGScoreCalculation = 83,
        /// <summary>
        /// The largest set: every type named in the lists above, NGIssue and NGRecommendation
        /// included, with only NGWorkpaper itself passed true.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedPasteType(TmObjectType.NGObjective)]
        [AllowedPasteType(TmObjectType.NGStrategicRisk)]
        [AllowedPasteType(TmObjectType.NGRisk)]
        [AllowedPasteType(TmObjectType.NGControl)]
        [AllowedPasteType(TmObjectType.NGProcedure)]
        [AllowedPasteType(TmObjectType.NGIssue)]
        [AllowedPasteType(TmObjectType.NGRecommendation)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, false)]
        [AllowedDropType(TmObjectType.NGStrategicRisk, false)]
        [AllowedDropType(TmObjectType.NGRisk, false)]
        [AllowedDropType(TmObjectType.NGControl, false)]
        [AllowedDropType(TmObjectType.NGProcedure, false)]
        [AllowedDropType(TmObjectType.NGIssue, false)]
        [AllowedDropType(TmObjectType.NGRecommendation, false)]
        [AllowedDropType(TmObjectType.NGWorkpaper, true)]
        NGWorkpaper = 90,
        NGWorkflowState = 100,
        NGWorkflowAction = 101,
        NGWorkflowSubAction = 120,
        NGProjectPhase = 130,
        NGProjectPhaseMilestone = 131,
        NGAuditPlan = 132,
        /// <summary>
        /// Carries a single drop entry for its own type, passed true, and no paste entries.
        /// </summary>
        [AllowedDropType(TmObjectType.NGCoachingNote, true)]
        NGCoachingNote = 140,
        NGCoachingNoteComment = 141,
        NGAuditReport = 150,
        /// <summary>
        /// The NGObjective lists with NGObjective added, and NGStrategicRisk itself as the true
        /// drop entry.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedPasteType(TmObjectType.NGObjective)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        [AllowedDropType(TmObjectType.NGObjective, false)]
        [AllowedDropType(TmObjectType.NGStrategicRisk, true)]
        NGStrategicRisk = 155,
        TeamStoreStrategicRisk = 156,
        NGStrategicRiskBase = 157,
        NGTeam = 158,
        NGTimesheet = 160,
        NGTimeEntry = 161,
        NGProjectPhaseDefinition = 162,
        NGTimeHoliday = 163,
        NGTimeNonWorking = 164,
        NGTimeAdmin = 165,
        /// <summary>
        /// Both lists hold exactly NGProject, NGFolder and DimensionNode. NGFolder's self entry is
        /// passed false, making it the one attributed member with no true drop entry. NGProject,
        /// which appears in many lists, carries no attributes of its own.
        /// </summary>
        [AllowedPasteType(TmObjectType.NGProject)]
        [AllowedPasteType(TmObjectType.NGFolder)]
        [AllowedPasteType(TmObjectType.DimensionNode)]
        [AllowedDropType(TmObjectType.NGProject, false)]
        [AllowedDropType(TmObjectType.NGFolder, false)]
        [AllowedDropType(TmObjectType.DimensionNode, false)]
        NGFolder = 166,
        NGTLFolder = 167,
        NGSampleDocument = 168,
        NGTLWorkpaper = 169,
        DataMigrationJob = 170,
        NGWorkStatusComment = 171,
        NGDocumentRequest = 172,
        NGCapacityPlanningItem = 173,
        NGCapacityPlanningItemEntry = 174,
        NGOfflineJob = 175,
        ResponseTracking = 176,
        Agile = 177,
        NGOrgHierarchyContext = 189,
        NGHyperlink = 200,
        TeamScheduleApplicationRole = 1000,
        ManagerialRole = 1001,
        TeamSchedulePlanRole = 1002,
        TecApplicationRole = 1003,
        NGWorkflowObjectHistory = 1004,
        NGWorkflowObjectState = 1005,
        NGReportGrid = 1014,
        NGReportDashboard = 1015,
        /// <summary>
        /// Drop entries only: NGReportFolder passed false and the member's own type passed true;
        /// NGReportFolder itself has no attributes.
        /// </summary>
        [AllowedDropType(TmObjectType.NGReportFolder, false)]
        [AllowedDropType(TmObjectType.NGReportCustomization, true)]
        NGReportCustomization = 1016,
        NGReportFolder = 1017,
        NGReportShortcut = 1018,
        NGReportSchedule = 1019,
        /// <summary>
        /// This value breaks the ascending run around it. Code that compares or sorts by number
        /// places it between NGOrgHierarchyContext (189) and NGHyperlink (200), not after
        /// NGReportSchedule (1019).
        /// </summary>
        NGReportScheduleHistory = 190,
        NGReportScheduleRecipient = 191,
        ControlTemplateFolder = 15000,
        RiskTemplateFolder = 15001,
        ProgramTemplateFolder = 15002,
        RiskUniverseCabinet = 15003,
        StandardCabinet = 15004,
        /// <summary>
        /// Many NG members list this type for paste and drop, yet its own attribute allows only a
        /// drop of DimensionNode, passed true.
        /// </summary>
        [AllowedDropType(TmObjectType.DimensionNode, true)]
        DimensionNode = 15005,
        LogicalCabinet = 15007,
        LogicalFolder = 15008,
        LogicalTemplate = 15009,
        SurveyCabinet = 15010,
        QuestionTemplateFolder = 15011,
        SurveyTemplateFolder = 15012,
        ObjectiveTemplateFolder = 15013,
        ObjectiveTemplate = 15014,
        ProjectOpinion = 15015,
        ProjectProfile = 15016,
        Perspective = 15017,
        GlobalIssueTrackingContext = 15018,
        StrategicRiskTemplateFolder = 15019,
        ProjectPhaseDefinition = 15020,
        ProjectPhaseMilestoneDefinition = 15021,
        WorkflowRuleChoice = 15022,
        ControlBatchViewModel = 15023,
        ProcedureBatchViewModel = 15024,
        UniversalCabinet = 15025,
        FolderTemplate = 15026,
        WorkpaperTemplateFolder = 15027,
        ActivitySchedulingItem = 15028,
        ResourceSchedulingItem = 15029,
        SchedulingFolder = 15030,
        DashboardPanelTemplate = 15031,
        CapacityPlanningItemProject = 15032,
        CapacityPlanningItemProjectFolder = 15033,
        CapacityPlanningItemOtherActivityFolder = 15034,
        CapacityPlanningItemRole = 15035,
        IssueBatchViewModel = 15036,
        IssueTemplateFolder = 15037,
        /// <summary>
        /// Declared after the 15000 range but numbered 1021, so this value and the next (1022) sit
        /// just above NGReportSchedule (1019), with 1020 unused.
        /// </summary>
        TeamStoreIssue = 1021,
        NGForecast = 1022,
    }
}
