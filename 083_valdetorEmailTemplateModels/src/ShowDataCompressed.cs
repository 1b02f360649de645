using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Email.TemplateModels
{
    /// <summary>
    /// <para>Show the data compressed into a single enitity</para>
    /// </summary>
    public class ShowDataCompressed
    {
        /// <summary>
        /// Several tables rendered together in one e-mail; the list starts null.
        /// </summary>
        public List<ShowData> Data { get; set; }
    }
}
