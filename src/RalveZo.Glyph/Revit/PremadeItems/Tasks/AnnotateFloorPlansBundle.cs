/*
 * Defines a premade bundle of two annotation tasks for floor plans: a dimensioning task that works
 * on elements already in the model, then a tagging task set to take the elements of the task
 * before it. The constructor fills in name, description, task list and icon path, and the two
 * private factories only set each task's element selection.
 */
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Task;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZo.Glyph.Revit.PremadeItems
{
    public class AnnotateFloorPlansBundle : GlyphBundle
    {
        #region Constructors

        public AnnotateFloorPlansBundle()
        {
            Name = "Annotate Floor Plans Bundle";
            Description = "Creates all annotations for floor plans.";
            Tasks = new List<GlyphTask>
            {
                CreateDimensionViewsByCategoryBundleTaskCreation(),
                CreateTagViewsByCategoryBundleTaskCreation()
            };

            // GetCallingAssembly resolves to the assembly that invoked this constructor, so the
            // icon resource is looked up relative to whichever assembly constructs the bundle.
            IconPath = ResourceHelper.GetLocationUri("Resources/BundleIcon_48px.png", Assembly.GetCallingAssembly()).AbsoluteUri;
        }

        #endregion

        #region Private Methods

        private static DimensionViewsByCategoryTask CreateDimensionViewsByCategoryBundleTaskCreation()
        {
            return new DimensionViewsByCategoryTask()
            {
                ElementSelectionOptions = new List<ElementSelectionOption>
                {
                    ElementSelectionOption.ExistingElements
                }
            };
        }

        private static TagViewsByCategoryTaskTask CreateTagViewsByCategoryBundleTaskCreation()
        {
            // Because this task is set to ElementsPreviousTask, its place after the dimension task
            // in the list matters.
            return new TagViewsByCategoryTaskTask()
            {
                ElementSelectionOptions = new List<ElementSelectionOption>
                {
                    ElementSelectionOption.ElementsPreviousTask
                }
            };
        }

        #endregion
    }
}
