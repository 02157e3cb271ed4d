namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using Common.Structs;
using Common.Revit.UI;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;


    /// <summary>
    /// Class to hold the Key Sheet elements (location on the page and the drawing area).  Fully custom sheets should be able to be derived from this class... need current logic to start
    /// </summary>
    [JsonObject]
    public class SheetSchema : BaseSchemaDrawBoxItem
    {

        public string SchemaName { get; set; }

        //Used as the Key Values for the sheet output
        //Out front, ignored for serialization
        [JsonIgnore]public XY TopLeftCorner { get; private set; }
        /// <summary>
        /// These fields are ignored by JSON, so a deserialized schema has no layout until
        /// CreateSheetSchema builds one.
        /// </summary>
        [JsonIgnore]public double Width { get; private set; }
        [JsonIgnore]public double Height { get; private set; }



        //Same values are input but ignored for serialization... Used for the calcs elsewhere
        [JsonIgnore]public double BorderTop { get; private set; }
        [JsonIgnore]public double BorderLeft { get; private set; }
        [JsonIgnore]public double BorderBottom { get; private set; }
        [JsonIgnore]public double BorderRight { get; private set; }

        public string TitleBlockId { get; set; }

        //Primary draw box
        [JsonIgnore]public SchemaDrawBox DrawingArea { get; private set; }
       
        //Schema for the sub boxes on the page
        [JsonProperty]public SchemaDrawBoxCollection DrawBoxes { get; internal set; }


        [JsonConstructor]
        internal SheetSchema() { }
        /// <summary>
        /// Width and height go to both the base size and the schema's own Width and Height.
        /// </summary>
        private SheetSchema(string titleBlockId, XY topLeftCorner, double width, double height, double borderTop, double borderLeft, double borderBottom, double borderRight) : base(0,width,height)
        {
            TitleBlockId = titleBlockId;
            TopLeftCorner = topLeftCorner;
            Width = width;
            Height = height;
            BorderTop = borderTop;
            BorderLeft = borderLeft;
            BorderBottom = borderBottom;
            BorderRight = borderRight;            
        }

        public static SheetSchema CreateSheetSchema(string schemaName,
            string titleBlockId,
            XY topLeftCorner,
            double width,
            double height,
            double borderTop,
            double borderLeft,
            double borderBottom,
            double borderRight,
            SchemaDrawBoxCollection schemaCollection)
        {
            // SchemaName and DrawBoxes are set after construction because the private constructor
            // does not take them.
            var returnSchema = new SheetSchema(titleBlockId,topLeftCorner,width,height,borderTop,borderLeft,borderBottom,borderRight);          
            returnSchema.SchemaName = schemaName;
            returnSchema.DrawBoxes = schemaCollection;
            
            //Creates the master drawing area
            returnSchema.DrawingArea = new SchemaDrawBox(0,
                new XY(topLeftCorner.X + borderLeft, topLeftCorner.Y - borderTop),
                width - borderLeft - borderRight,
                height - borderTop - borderBottom, null    );

            return returnSchema;
        }
        

       
    }
