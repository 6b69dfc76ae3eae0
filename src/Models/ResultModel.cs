/*
 * Form and transfer model for one result; both fields are required, and GPA is kept as text.
 */
using System.ComponentModel.DataAnnotations;
namespace ChartApplication.Models
{
    public class ResultModel
    {
        [Required]
        public string ID { get; set; }

        [Required]
        public string GPA { get; set; }
    }
}
