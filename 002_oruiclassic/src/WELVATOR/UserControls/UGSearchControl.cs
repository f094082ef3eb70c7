namespace WELVATOR.UserControls
{
    using AsyncClient.SearchSystem;

    /// <summary>
    /// The search form's fields; GetSearchFieldName gives each one's name in the index.
    /// </summary>
    public enum SearchField
    {
        HasWords,
        DoesntHaveWords,
        From,
        To,
        Subject,
        HasAttach,
        DateFrom,
        DateTo
    }

    /// <summary>Result of adding a search field to a query.</summary>
    public enum AsfResult
    {
        Added,
        NotAdded,
        Error
    }

    /// <summary>
    /// The search form's fields.
    /// </summary>
    public class UGSearchControl
    {
        /// <summary>The index's name of a search field; empty when the index does not support it.</summary>
        public static string GetSearchFieldName(SearchField field)
        {
            // Every member has a case, so only a value outside the enum, such as a cast integer,
            // reaches the empty result.
            switch (field)
            {
                case SearchField.HasWords:
                    return FindField.HasWords;
                case SearchField.DoesntHaveWords:
                    return FindField.DoesntHaveWords;
                case SearchField.From:
                    return FindField.From;
                case SearchField.To:
                    return FindField.To;
                case SearchField.Subject:
                    return FindField.Subject;
                case SearchField.HasAttach:
                    return FindField.HasAttach;
                case SearchField.DateFrom:
                    return FindField.DateFrom;
                case SearchField.DateTo:
                    return FindField.DateTo;
            }
            return string.Empty;
        }
    }
}
