/*
 * Tags elements in Revit views from preprocessed per-view, per-category tag data, and reports
 * which annotations were produced for each view. Execute preprocesses the settings, then
 * TagCreationExecute walks views and categories inside one transaction group. Where asked, it
 * exports a view image for annotation collision checks and restores the view graphics afterwards.
 * Each category is routed by its grouping strategy to individual tags, to multi-leader tags for
 * proximity groups, or to one representative tag per group. Every tag is created in its own
 * transaction, so a failure drops only that tag, and failures are logged instead of stopping the
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit.Commands.Tags.Helpers;
using RalveZo.Glyph.Revit.Commands.Tags.SettingsProcessor;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Revit.Commands.AnnotationCollision;
using RalveZo.Glyph.Revit.Revit;
using RalveZo.Revit.Collection;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Tags;

/// <summary>
/// Manual transaction mode is needed because the command opens its own TransactionGroup and per-tag
/// Transactions instead of having Revit wrap the call.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TagViewsByCategoryCommand : GlyphExternalCommand
{
    /// <summary>
    /// Entry point. It returns one GlyphElementUnit per processed view, mapping the view's UniqueId
    /// to the UniqueIds of the tags created in it. Progress goes through updateProgressBar, which
    /// may be null because every call uses the null-conditional operator.
    /// </summary>
    public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings,
        List<GlyphElementUnit> glyphElementUnits,
        Action<int> updateProgressBar)
    {
        try
        {
            // Preprocessing turns the task settings and input units into per-view category tag
            // data plus the creation settings, both read against the active document held in
            // RevitState.
            var (viewTagData, tagSettings) =
                TagSettingsProcessor.SettingsPreprocessor(RevitState.Document, taskSettings, glyphElementUnits);

            var glyphElementOutput = TagCreationExecute(RevitState.Document, viewTagData, tagSettings, updateProgressBar);

            // update progress bar to 100
            updateProgressBar?.Invoke(100);

            return glyphElementOutput;
        }
        catch (GlyphException ex)
        {
            // A GlyphException logs only its message, while any other exception logs ToString so
            // the stack trace reaches the log. Both are rethrown after logging, so the caller
            // still sees the failure.
            GlyphLogger.Log(new TaskLog
            {
                ElementAction = ElementAction.TagsCreated,
                Status = Status.Failed,
                Notes = ex.Message
            });
            throw ex;
        }
        catch (Exception ex)
        {
            GlyphLogger.Log(new TaskLog
            {
                ElementAction = ElementAction.TagsCreated,
                Status = Status.Failed,
                Notes = ex.ToString()
            });

            throw ex;
        }
    }
    /// <summary>
    /// Creates tags for every view and category and returns the per-view input/output id mapping.
    /// All edits run in transactions nested in one TransactionGroup that is assimilated at the end,
    /// so the whole run shows up as a single undo step.
    /// </summary>
    public List<GlyphElementUnit> TagCreationExecute(Document doc, List<ViewTagData> viewTagData,
        TagCreationSettings tagSettings, Action<int> updateProgressBar)
    {
        // Calculate progress tracking - count all categories being tagged across all views
        var progress = 0;
        // Progress is split evenly across all categories of all views using integer division. For
        // example, 3 categories give 33 per category, so the bar reaches 99 and Execute sets 100
        // at the end. With more than 100 categories the step is 0 and the bar stays at 0 until
        // that final call. With zero categories the step is set to 0 so there is no division by
        // zero.
        var totalCategories = viewTagData.Sum(vd => vd.TagData.Count);
        var progressPerCategory = totalCategories > 0 ? 100 / totalCategories : 0;
        updateProgressBar?.Invoke(progress);

        var annotationElements = new List<Element>();
        var glyphElementOutput = new List<GlyphElementUnit>();

        // a. Start a transaction group for tagging
        using (var trans = new TransactionGroup(doc))
        {
            trans.Start("Tag Elements in Views");

            // b. Process each view
            foreach (var viewData in viewTagData)
            {
                var view = viewData.View;
                var categoriesNeedingTags = viewData.TagData;

                // Skip if no categories need tagging for this view
                if (!categoriesNeedingTags.Any())
                {
                    // A view with no categories produces no output unit at all, not even an empty
                    // one.
                    continue;
                }

                // Export image of crop views for collision detection
                var annotationCollision =
                    categoriesNeedingTags.Any(x => x.Settings.AutoCollisionSelected && view.CropBoxActive)
                        ? AnnotationCollision.AnnotationCollision.ExportImageAnnotationCollision(view)
                        : null;

                // Check to make sure cropbox is turned on. Tagging still continues without collision detection
                if (annotationCollision is null)
                {
                    // The collision image is exported only when some category asks for auto
                    // collision and the crop box is active, and all categories of this view share
                    // it. A null result while auto collision was requested is logged against the
                    // view with a crop box note, and tagging goes on without collision placement.
                    if (categoriesNeedingTags.Any(x => x.Settings.AutoCollisionSelected))
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                            ElementName = view.Title ?? "",
                            ElementAction = ElementAction.TagsCollision,
                            Status = Status.Failed,
                            Notes = "CropBox needs to be turned on"
                        });
                    }
                }

                // Start collecting annotation elements
                var viewAnnotationElements = new List<Element>();

                // c. Process each category for tagging
                foreach (var tagData in categoriesNeedingTags)
                {
                    // Progress advances before the empty check, so categories with no tag elements
                    // still count toward the total.
                    progress += progressPerCategory;
                    updateProgressBar?.Invoke(progress);

                    var category = tagData.Category;
                    var tagSetting = tagData.Settings;
                    var tagsToCreate = tagData.TagElements;

                    // Skip if no tags to create
                    var annotationsToReturn = new List<Element>();
                    // A category with no tag elements creates nothing and writes no log entry.
                    if (tagsToCreate.Any())
                    {
                        // Process tags and get any annotations created
                        var categoryAnnotations =
                            ProcessTagsForCategory(doc, view, tagData, annotationCollision);
                        // Annotations from every category in this view are pooled, so the view's
                        // single output unit lists them all.
                        viewAnnotationElements.AddRange(categoryAnnotations);

                        // Log the successful creation
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                            ElementName = $"{view.Title} - {category.Name}",
                            ElementAction = ElementAction.TagsCreated,
                            Status = Status.Success,
                            Notes = $"{categoryAnnotations.Count}"
                        });
                    }
                }

                // Graphics are restored only when collision detection applied override graphics.
                // This happens before moving on, so each view gets its original look back once its
                // categories are done.
                if (annotationCollision is not null && annotationCollision.CollisionOverrideGraphics is not null)
                {
                    // Return the graphics override for the current view
                    AnnotationCollision.AnnotationCollision.ReturnToOriginalGraphics(view, annotationCollision);
                }

                // One output unit per view that had tagging data: the view's UniqueId goes in, and
                // the UniqueIds of created tags come out. The filter keeps only elements that are
                // still valid objects with a UniqueId.
                glyphElementOutput.Add(
                    new GlyphElementUnit
                    {
                        InputUniqueIds = new List<string>
                        {
                            view.UniqueId
                        },
                        OutputUniqueIds = viewAnnotationElements.Where(x => x.IsValidObject && x is not null && x.UniqueId is not null)
                            .Select(x => x.UniqueId).ToList()
                    });

            }
            
            // Assimilate merges the transactions committed inside the group into one transaction
            // carrying the group's name.
            trans.Assimilate();
        }

        // Ensure the image export directory is deleted if it was created
        AnnotationCollision.AnnotationCollision.EnsureAnnotationCollisionDirectoryIsDeleted();
        return glyphElementOutput;
    }

    /// <summary>
    /// Prepares the shared per-category inputs and then dispatches by grouping strategy. The tag
    /// family size, meaning the tag's bounding extents relative to its point, is measured from the
    /// first tag element. It is measured only when collision data exists or a custom elbow is
    /// requested, and that one size is then reused for every tag in the category.
    /// </summary>
    private List<Element> ProcessTagsForCategory(Document doc, View view,
        TagElementData tagData, AnnotationCollision.AnnotationCollision annotationCollision)
    {
        var category = tagData.Category;
        var tagSetting = tagData.Settings;
        var tagsToCreate = tagData.TagElements;

        // Create a list to store annotations created in this method
        var createdAnnotations = new List<Element>();

        // Find tag family size with overlap elimination
        var tagFamilySize = annotationCollision is not null
            ? TagTypeSize.CreateTagTypeSize(view, tagsToCreate.FirstOrDefault(),
                tagsToCreate.FirstOrDefault().TagType, tagsToCreate.FirstOrDefault().TagPoint)
            : null;

        // Auto collision was requested but no size is available, either because the view produced
        // no collision image or because measuring failed. The category is still tagged, at the
        // stored tag points.
        if (tagFamilySize is null && tagSetting.AutoCollisionSelected)
        {
            GlyphLogger.Log(new TaskLog
            {
                ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                ElementName = $"{view.Title} - {category.Name}",
                ElementAction = ElementAction.TagsCollision,
                Status = Status.Failed,
                Notes = "Failed to get Tag BoundingBox"
            });
        }

        if (annotationCollision is not null)
        {
            // With collision on, a negative maximum offset is made positive, so -3 becomes 3, and
            // the change is logged as a success with notes. The value is written back into the
            // settings object, so it stays positive for any later use of that same object.
            if (tagSetting.MaxOffsetFromElement < 0)
            {
                tagSetting.MaxOffsetFromElement = Math.Abs(tagSetting.MaxOffsetFromElement);
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                    ElementName = $"{view.Title} - {category.Name}",
                    ElementAction = ElementAction.TagsCollision,
                    Status = Status.SuccessSeeNotes,
                    Notes = "Max offset from element cannot be less than 0. Negative offset can only be used when annotation collision is off"
                });
            }
        }

        // Convert from glyph TagOrientation settings to Revit version
        var tagOrientation = tagSetting.TagOrientation == TagOrientation.Horizontal
            ? Autodesk.Revit.DB.TagOrientation.Horizontal
            : Autodesk.Revit.DB.TagOrientation.Vertical;

        // Convert from glyph Tag leader settings to Revit version
        var tagCondition = tagSetting.TagEndCondition == TagLeaderCondition.FreeEnd
            ? LeaderEndCondition.Free
            : LeaderEndCondition.Attached;

        // Calculate custom elbow point if needed
        if (tagSetting.UseCustomElbowCondition && tagFamilySize is null)
        {
            // A custom elbow needs the tag size even without collision detection, so the size is
            // measured here if the collision branch did not already do it.
            tagFamilySize = TagTypeSize.CreateTagTypeSize(view, tagsToCreate.FirstOrDefault(),
                tagsToCreate.FirstOrDefault().TagType, tagsToCreate.FirstOrDefault().TagPoint);
        }

        // Process based on grouping strategy
        switch (tagSetting.GroupingStrategy)
        {
            case TagGroupingStrategy.SingleIndividual:
                // Create individual tag for each element
                createdAnnotations = CreateIndividualTags(doc, view, tagsToCreate, tagSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                break;

            case TagGroupingStrategy.GroupByProximityMultiLeader:
                // Group elements by proximity and create multi-leader tags
                createdAnnotations = CreateMultiLeaderGroupedTags(doc, view, tagsToCreate, tagSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                break;

            case TagGroupingStrategy.GroupByProximitySingleTag:
                // Group elements by proximity but create only one tag per group
                createdAnnotations = CreateSingleTagPerGroup(doc, view, tagsToCreate, tagSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                break;

            // An unrecognised grouping strategy falls back to one tag per element.
            default:
                // Default to individual tags
                createdAnnotations = CreateIndividualTags(doc, view, tagsToCreate, tagSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                break;
        }

        return createdAnnotations;
    }

    /// <summary>
    /// Tags each element on its own. A failed tag comes back as null and is left out, so the result
    /// can be shorter than the input.
    /// </summary>
    private List<Element> CreateIndividualTags(Document doc, View view,
        List<TagElement> tagElements, TagCreationSetting tagCreationSetting,
        AnnotationCollision.AnnotationCollision annotationCollision, TagTypeSize tagFamilySize,
        Autodesk.Revit.DB.TagOrientation tagOrientation, LeaderEndCondition tagCondition, Category category)
    {
        var createdTags = new List<Element>();

        foreach (var tagElement_ in tagElements)
        {
            var createdTag = CreateIndividualTag(doc, view, tagElement_, tagCreationSetting,
                annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
            
            if (createdTag is not null)
                createdTags.Add(createdTag);
        }

        return createdTags;

    }

    /// <summary>
    /// Groups elements by shared properties within GroupingProximity in this view. A group of one
    /// gets an ordinary tag, and a larger group gets one tag with a leader to each member. Null
    /// results are dropped.
    /// </summary>
    private List<Element> CreateMultiLeaderGroupedTags(Document doc, View view,
        List<TagElement> tagElements, TagCreationSetting tagCreationSetting,
        AnnotationCollision.AnnotationCollision annotationCollision, TagTypeSize tagFamilySize,
        Autodesk.Revit.DB.TagOrientation tagOrientation, LeaderEndCondition tagCondition, Category category)
    {
        var createdTags = new List<Element>();

        // Group elements by proximity and shared properties
        var groupedElements = TagHelper.GroupElementsBySharedProperties(tagElements,
            tagCreationSetting.GroupingProximity, view);

        foreach (var group in groupedElements)
        {
            if (group.Count == 1)
            {
                // Single element group - create individual tag
                var singleTag = CreateIndividualTag(doc, view, group.First(), tagCreationSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                
                if (singleTag is not null)
                    createdTags.Add(singleTag);
            }
            else
            {
                // Multiple elements - create multi-leader tag using first element as primary
                var multiLeaderTag = CreateMultiLeaderTag(doc, view, group, tagCreationSetting,
                    annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
                
                if (multiLeaderTag is not null)
                    createdTags.Add(multiLeaderTag);
            }
        }

        return createdTags;
    }

    /// <summary>
    /// Uses the same grouping as the multi-leader strategy but tags only the first element of each
    /// group, so the other members get no tag of their own.
    /// </summary>
    private List<Element> CreateSingleTagPerGroup(Document doc, View view,
        List<TagElement> tagElements, TagCreationSetting tagCreationSetting,
        AnnotationCollision.AnnotationCollision annotationCollision, TagTypeSize tagFamilySize,
        Autodesk.Revit.DB.TagOrientation tagOrientation, LeaderEndCondition tagCondition, Category category)
    {
        var createdTags = new List<Element>();

        // Group elements by proximity but only tag the representative element
        var groupedElements = TagHelper.GroupElementsBySharedProperties(tagElements,
            tagCreationSetting.GroupingProximity, view);

        foreach (var group in groupedElements)
        {
            // Only create a tag for the first element in each group
            var singleTag = CreateRepresentativeTag(doc, view, group, tagCreationSetting,
                annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
            
            if (singleTag is not null)
                createdTags.Add(singleTag);
        }

        return createdTags;
    }

    /// <summary>
    /// Builds one tag hosted on the group's first element, then attaches the remaining elements as
    /// extra references. Placement, the collision search and creation all run in one
    /// failure-handled transaction. Any exception is logged against the view and category and null
    /// is returned, so that group gets no tag.
    /// </summary>
    private Element CreateMultiLeaderTag(Document doc, View view, List<TagElement> tagElements,
        TagCreationSetting tagCreationSetting, AnnotationCollision.AnnotationCollision annotationCollision,
        TagTypeSize tagFamilySize, Autodesk.Revit.DB.TagOrientation tagOrientation, 
        LeaderEndCondition tagCondition, Category category)
    {

        try
        {
            using (var groupTransaction = new Transaction(doc).SetFailureHandling())
            {
                groupTransaction.Start("Create Multi-Leader Tag");

                // Calculate group center for single tag placement
                var groupCenter = TagHelper.CalculateGroupCenter(view, tagElements);
                
                // Calculate optimal tag position
                var tagPoint = CalculateOptimalTagPosition(groupCenter, tagElements, view, tagCreationSetting);

                // Check for collision if enabled
                if (annotationCollision is not null && tagFamilySize is not null)
                {
                    // The collision search uses the group's average facing direction and the first
                    // element's category id. If no free point is found, the computed group
                    // position is kept.
                    var facingDirection = TagHelper.CalculateAverageFacingDirection(tagElements);
                    var availablePoint = AnnotationCollision.AnnotationCollision.IsTagPointFree(view, annotationCollision,
                        facingDirection, tagPoint, tagFamilySize,
                        tagElements[0].ElementBeingTagged.Category.Id.GetElementIdInteger(),
                        tagCreationSetting.MaxOffsetFromElement);

                    if (availablePoint is not null)
                        tagPoint = availablePoint;
                }

                // Use the first element as the "host" for the tag
                var primaryElement = tagElements[0];
                
                // Create reference for the primary element
                Reference taggedReference;
                // A linked element needs a reference converted through the link instance found by
                // its LinkedModelName. A host element uses its stored reference when present and
                // otherwise a new one.
                if (primaryElement.IsLinkedElement)
                {
                    var linkInstance = LinkUtil.GetLinkInstanceFromString(doc, primaryElement.LinkedModelName);
                    taggedReference = new Reference(primaryElement.ElementBeingTagged).CreateLinkReference(linkInstance);
                }
                else
                {
                    taggedReference = primaryElement.StoredReference ?? new Reference(primaryElement.ElementBeingTagged);
                }

                // Create the initial tag
                Element createdTag = null;
                // Room tags go through the room tag path, which takes the link instance id instead
                // of the reference built above. Other categories pass that reference along with
                // the primary element's leader end point.
                if (primaryElement.TagCategory == BuiltInCategory.OST_RoomTags)
                {
                    if (primaryElement.IsLinkedElement)
                    {
                        createdTag = TagCreation.RoomTagCreate(view, primaryElement.TagType, primaryElement.ElementBeingTagged,
                            tagPoint, tagCreationSetting.TagLeaderSelected, tagOrientation,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset, LinkUtil.GetLinkInstanceFromString(doc, primaryElement.LinkedModelName).Id);
                    }
                    else
                    {
                        createdTag = TagCreation.RoomTagCreate(view, primaryElement.TagType, primaryElement.ElementBeingTagged,
                            tagPoint, tagCreationSetting.TagLeaderSelected, tagOrientation,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset);
                    }
                }
                else
                {
                    createdTag = TagCreation.TagCreate(view, primaryElement.TagType, primaryElement.ElementBeingTagged,
                        tagCreationSetting.TagLeaderSelected, tagOrientation, tagCondition,
                        tagPoint, primaryElement.LeaderEndPoint,
                        tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                        tagCreationSetting.ElbowOffset, tagFamilySize, taggedReference);
                }


                // Add additional elements to the tag using AddReferences
                if (tagElements.Count > 1 && createdTag is IndependentTag independentTag)
                {
                    // Extra references are added only when the created tag is an IndependentTag.
                    // In the Revit API a room tag is a different tag class, so a group of rooms
                    // ends up tagging only its primary room.
                    var additionalReferences = new List<Reference>();
                    // Index 0 is the host that was already tagged, so references start at the
                    // second element and keep the group's order.
                    for (var i = 1; i < tagElements.Count; i++) // Skip first element (already used)
                    {
                        var element = tagElements[i];
                        Reference reference;
                        
                        if (element.IsLinkedElement)
                        {
                            var linkInstance = LinkUtil.GetLinkInstanceFromString(doc, element.LinkedModelName);
                            reference = new Reference(element.ElementBeingTagged).CreateLinkReference(linkInstance);
                        }
                        else
                        {
                            reference = element.StoredReference ?? new Reference(element.ElementBeingTagged);
                        }
                        
                        additionalReferences.Add(reference);
                    }
                    
                    if (additionalReferences.Count > 0)
                    {
                        // Add references to the tag
                        independentTag.AddReferences(additionalReferences);
                        
                        // If leaders are enabled, refresh the leader configuration
                        if (tagCreationSetting.TagLeaderSelected)
                        {
                            // The tagged references are read back after AddReferences and matched
                            // to tagElements by position: reference i pairs with element i, and
                            // index 0 is left as the creation call set it.
                            var taggedRefs = independentTag.GetTaggedReferences();
                            
                            // Set individual leader elbow points if custom elbow condition is enabled
                            if (tagCreationSetting.UseCustomElbowCondition)
                            {
                                var allReferences = taggedRefs.ToList();
                                for (var i = 1; i < allReferences.Count && i < tagElements.Count; i++)
                                {
                                    // An elbow point is set for each added leader. A null result
                                    // from CalculateIndividualElbowPoint leaves that leader's
                                    // elbow where Revit placed it.
                                    var elbowPoint = CalculateIndividualElbowPoint(view, tagPoint, 
                                        tagElements[i], tagFamilySize, tagCreationSetting);
                                    
                                    if (elbowPoint is not null)
                                    {
                                        independentTag.SetLeaderElbow(allReferences[i], elbowPoint);
                                    }
                                }
                            }
                            
                            // Set individual leader end points if free end condition
                            if (tagCondition == LeaderEndCondition.Free)
                            {
                                // ToList creates a copy
                                var allReferences = taggedRefs.ToList();
                                for (var i = 1; i < allReferences.Count && i < tagElements.Count; i++)
                                {
                                    // With free leader ends, each added leader is moved to its own
                                    // element's leader end point.
                                    independentTag.SetLeaderEnd(allReferences[i], tagElements[i].LeaderEndPoint);
                                }
                            }
                        }
                    }
                }

                // Commit is the last step, so an exception anywhere above skips it and goes to the
                // catch.
                groupTransaction.Commit();
                return createdTag;
            }

        }
        catch (Exception ex)
        {
            GlyphLogger.Log(new TaskLog
            {
                ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                ElementName = $"{view.Title} - {category.Name}",
                ElementAction = ElementAction.TagsCreated,
                Status = Status.Failed,
                Notes = $"Failed to create multi-leader tag: {ex.Message}"
            });
            return null;
        }
    }

    /// <summary>
    /// Returns an elbow point beside the tag head for one leader. It returns null when there is no
    /// tag size, no element, or any exception. The tag box is rebuilt around tagPoint from the
    /// stored direction and distance pairs, and the elbow sits on the side midpoint facing the
    /// leader end, pushed outward by ElbowOffset.
    /// </summary>
    private XYZ CalculateIndividualElbowPoint(View view, XYZ tagPoint, 
        TagElement tagElement, TagTypeSize tagFamilySize, TagCreationSetting tagCreationSetting)
    {
        if (tagFamilySize is null || tagElement is null)
            return null;

        try
        {
            var leaderEndPoint = tagElement.LeaderEndPoint;
            var leaderDirection = (tagPoint - leaderEndPoint).Normalize();

            var tagMin = tagPoint + tagFamilySize.DirectionFromPointToBBmax * tagFamilySize.DistanceFromPointToBBmax;
            var tagMax = tagPoint + tagFamilySize.DirectionFromPointToBBmin * tagFamilySize.DistanceFromPointToBBmin;

            var left = TagTypeSize.GetLeftMiddlePoint(tagMin, tagMax);
            var right = TagTypeSize.GetRightMiddlePoint(tagMin, tagMax);
            var bottom = TagTypeSize.GetBottomMiddlePoint(tagMin, tagMax);
            var top = TagTypeSize.GetTopMiddlePoint(tagMin, tagMax);

            if (tagCreationSetting.ElbowOrientation == ElbowOrientation.Horizontal)
            {
                // A leader that already runs along the view's right direction needs no elbow, so
                // the leader end itself is returned.
                if (view.RightDirection.IsParallel(leaderDirection))
                    return leaderEndPoint;

                var leftDist = leaderEndPoint.DistanceTo(left);
                var rightDist = leaderEndPoint.DistanceTo(right);

                // The side nearer the leader end is picked, ties go to the left, and the point
                // then moves outward from that side. For example, leftDist 2 and rightDist 5 give
                // the left midpoint shifted by ElbowOffset along the negated right direction.
                var point = rightDist >= leftDist ? left : right;
                var direction = rightDist >= leftDist ? view.RightDirection.Negate() : view.RightDirection;

                return point + direction * tagCreationSetting.ElbowOffset;
            }
            else
            {
                // The vertical case follows the same rule. A leader along the up direction returns
                // its end point. Otherwise the nearer of top or bottom is chosen, ties go to the
                // top, and the point is shifted outward along up or down.
                if (view.UpDirection.IsParallel(leaderDirection))
                    return leaderEndPoint;

                var topDist = leaderEndPoint.DistanceTo(top);
                var bottomDist = leaderEndPoint.DistanceTo(bottom);

                var point = bottomDist >= topDist ? top : bottom;
                var direction = bottomDist >= topDist ? view.UpDirection : view.UpDirection.Negate();

                return point + direction * tagCreationSetting.ElbowOffset;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks the tag head position for a group from its center. Plan-type views use the center as
    /// it is. Elevations and sections lift it along world Z by OffsetFromTag, so an offset of 2
    /// places it 2 units above the center. Any other view type also uses the center.
    /// </summary>
    private XYZ CalculateOptimalTagPosition(XYZ elementGroupCenter, List<TagElement> tagElements, View view, 
        TagCreationSetting tagCreationSetting)
    {
        var viewType = view.ViewType;
        var facingDirection = tagElements[0].FacingDirection;

        // For plan views, use grouped center
        if (viewType == ViewType.FloorPlan || viewType == ViewType.CeilingPlan || 
            viewType == ViewType.AreaPlan || viewType == ViewType.EngineeringPlan)
        {
            return elementGroupCenter;
        }
        // For elevation/section views, offset above the center
        else if (viewType == ViewType.Elevation || viewType == ViewType.Section)
        {
            var verticalDirection = XYZ.BasisZ;
            return elementGroupCenter + verticalDirection * tagCreationSetting.OffsetFromTag;
        }

        return elementGroupCenter;
    }

    /// <summary>
    /// Hands the group's first element to CreateIndividualTag, so that element's own tag point,
    /// reference and leader end decide where the group's single tag goes.
    /// </summary>
    private Element CreateRepresentativeTag(Document doc, View view, List<TagElement> tagElements,
        TagCreationSetting tagCreationSetting, AnnotationCollision.AnnotationCollision annotationCollision,
        TagTypeSize tagFamilySize, Autodesk.Revit.DB.TagOrientation tagOrientation, 
        LeaderEndCondition tagCondition, Category category)
    {
        // For single tag per group, use the first element as representative
        var representativeElement = tagElements[0];
        
        // Create the tag using the representative element's data
        return CreateIndividualTag(doc, view, representativeElement, tagCreationSetting,
            annotationCollision, tagFamilySize, tagOrientation, tagCondition, category);
    }

    /// <summary>
    /// Places and creates a single tag in its own failure-handled transaction. The stored tag point
    /// is used unless both the collision data and the tag size are available. In that case
    /// IsTagPointFree is asked for a free point, using the element's facing direction, its category
    /// id and MaxOffsetFromElement.
    /// </summary>
    private Element CreateIndividualTag(Document doc, View view, TagElement tagElement,
        TagCreationSetting tagCreationSetting, AnnotationCollision.AnnotationCollision annotationCollision,
        TagTypeSize tagFamilySize, Autodesk.Revit.DB.TagOrientation tagOrientation, LeaderEndCondition tagCondition, Category category)
    {
        // Calculate a new tag head location that is free from overlap

        // Use old tag point as default
        var newTagPoint = tagElement.TagPoint;

        //Caculate new location
        if (annotationCollision is not null && tagFamilySize is not null)
        {
            newTagPoint = AnnotationCollision.AnnotationCollision.IsTagPointFree(view, annotationCollision,
                tagElement.FacingDirection, tagElement.TagPoint, tagFamilySize,
                tagElement.ElementBeingTagged.Category.Id.GetElementIdInteger(),
                tagCreationSetting.MaxOffsetFromElement);
        }

        // if the value is null after refreshing the location, fall back to the original tag point.
        if (newTagPoint is null)
        {
            // A null point, as when the collision search returns none, falls back to the stored
            // tag point. A failed collision entry is logged, but the tag is still created.
            newTagPoint = tagElement.TagPoint;
            GlyphLogger.Log(new TaskLog
            {
                ElementId = ((Element)view).Id.GetElementIdInteger().ToString(),
                ElementName = $"{view.Title} - {category.Name}",
                ElementAction = ElementAction.TagsCollision,
                Status = Status.Failed
            });
        }

        using (var tagTransaction = new Transaction(doc).SetFailureHandling())
        {
            try
            {
                Element createdTag = null;

                tagTransaction.Start("Create Tags");

                // Handles room creations, room tags are different and can have elbow conditions with options
                if (tagElement.TagCategory == BuiltInCategory.OST_RoomTags)
                {
                    // A linked room is tagged with the id of the link instance named by its
                    // LinkedModelName, and a host room without one.
                    if (tagElement.IsLinkedElement)
                    {
                        createdTag = TagCreation.RoomTagCreate(view, tagElement.TagType, tagElement.ElementBeingTagged,
                            newTagPoint, tagCreationSetting.TagLeaderSelected, tagOrientation,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset, LinkUtil.GetLinkInstanceFromString(doc, tagElement.LinkedModelName).Id);
                    }
                    else
                    {
                        createdTag = TagCreation.RoomTagCreate(view, tagElement.TagType, tagElement.ElementBeingTagged,
                            newTagPoint, tagCreationSetting.TagLeaderSelected, tagOrientation,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset);
                    }
                }
                // Create the tag normally
                else
                {
                    if (tagElement.IsLinkedElement)
                    {
                        // A non-room tag on a linked element needs a link reference, built from
                        // the element and the link instance named by LinkedModelName.
                        var linkInstance = LinkUtil.GetLinkInstanceFromString(doc, tagElement.LinkedModelName);

                        var reference = new Reference(tagElement.ElementBeingTagged).CreateLinkReference(linkInstance);

                        createdTag = TagCreation.TagCreate(view, tagElement.TagType, tagElement.ElementBeingTagged,
                            tagCreationSetting.TagLeaderSelected, tagOrientation, tagCondition,
                            newTagPoint, tagElement.LeaderEndPoint,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset, tagFamilySize, reference);
                    }
                    else
                    {
                        // A host element passes its stored reference straight to TagCreate.
                        createdTag = TagCreation.TagCreate(view, tagElement.TagType, tagElement.ElementBeingTagged,
                            tagCreationSetting.TagLeaderSelected, tagOrientation, tagCondition,
                            newTagPoint, tagElement.LeaderEndPoint,
                            tagCreationSetting.UseCustomElbowCondition, tagCreationSetting.ElbowOrientation,
                            tagCreationSetting.ElbowOffset, tagFamilySize, tagElement.StoredReference);
                    }
                }

                tagTransaction.Commit();
                return createdTag;
            }
            catch (Exception)
            {
                // Roll back the transaction if there's an error
                if (tagTransaction.HasStarted())
                {
                    // A failure rolls back only this tag's transaction and returns null, so the
                    // caller skips the tag and goes on with the next element. Nothing is logged
                    // here.
                    tagTransaction.RollBack();
                }
                return null;
            }
        }
    }
}
