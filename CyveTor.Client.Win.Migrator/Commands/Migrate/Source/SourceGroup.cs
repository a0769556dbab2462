namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// One group row. The old rows hold no text data, icons or skip-colour flag: those stay unset.
    /// </summary>
    public class SourceGroup
    {
        public int Id { get; set; }
        public int? FolderId { get; set; }
        public int Sequence { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Type { get; set; }
        public string Key { get; set; }
        public string TagTreatment { get; set; }
        public string WithRuleAction { get; set; }
        public string ShortcutKey { get; set; }
        public int? ThumbnailTagApply { get; set; }

        public string DisplayName
        {
            get { return Name; }
        }

        public string TextData { get; set; }
        public bool? SkipColor { get; set; }
        public string Icon16 { get; set; }
        public string Icon32 { get; set; }
        public bool DeleteWhenNotUsed { get; set; }
    }
}
