namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// What the QuickBooks export writes into each field: the chosen item and its text.
    /// </summary>
    public class QuickBooksSettings
    {
        public string JobItem { get; set; }
        public string JobText { get; set; }
        public string EmployeeItem { get; set; }
        public string EmployeeText { get; set; }
        public string ServiceItemItem { get; set; }
        public string ServiceItemText { get; set; }
        public bool IsItemUnderJob { get; set; }
        public string PayrollItemItem { get; set; }
        public string PayrollItemText { get; set; }
        public string NotesItem { get; set; }
        public string NotesText { get; set; }
        public string BillableItem { get; set; }
        public bool Billable { get; set; }
    }
}
