namespace RaltaTec.Models
{
    public enum ParfumServiceAromatModelConcentree
    {
        /// <summary>
        /// The unkown
        /// </summary>
        unkown,
        /// <summary>
        /// The edt
        /// </summary>
        edt,
        /// <summary>
        /// The edp
        /// </summary>
        edp = 3,
        /// <summary>
        /// The hair
        /// </summary>
        hair = 5,
    }
}
