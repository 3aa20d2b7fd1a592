/*
 * Wraps a TemplateLayoutModel for navigation. The constructor stores the given model, and the
 * model stays settable afterwards.
 */
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Infrastructure.NavParams
{
    public class TemplateLayoutNavParam
    {
        public TemplateLayoutNavParam(TemplateLayoutModel templateLayoutModel)
        {
            TemplateLayoutModel = templateLayoutModel;
        }
        
        public TemplateLayoutModel TemplateLayoutModel { get; set; }
    }
}
