using System;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// A library of a course base, kept in CourseBase.Libraries.
    /// </summary>
    [Serializable]
    public class Library {
    }
}
