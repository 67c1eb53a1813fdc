namespace DataLayerWpf.Migrations.Adjustments
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Added_FKs : DbMigration
    {
        #region [ Migration Methods ]

        public override void Up()
        {
            CreateTable(
                    "dbo.tblAdjustmentCategory_Adjustment",
                    c => new
                        {
                            AdjustmentCategory_AdjustmentID = c.String(nullable: false, maxLength: 128),
                            BusinessID = c.String(maxLength: 25),
                            AdjustmentCategoryID = c.String(maxLength: 128),
                            AdjustmentID = c.String(maxLength: 10),
                            CurrentVersion = c.String(maxLength: 25),
                            SeedVersion = c.Long(nullable: false),
                            DeletedOnSiteID = c.String(maxLength: 10),
                            Status = c.Single(nullable: false),
                            CreatedSiteID = c.String(nullable: false, maxLength: 25),
                            CreatedDate = c.Single(nullable: false),
                            CreatedByUserID = c.String(nullable: false, maxLength: 25),
                            CreatedSessionReference = c.String(nullable: false, maxLength: 25),
                            CreatedQualifier1 = c.String(),
                            CreatedQualifier2 = c.String(),
                            CreatedQualifier3 = c.String(),
                            LastSavedDate = c.Single(nullable: false),
                            LastSavedByPositionID = c.String(nullable: false, maxLength: 25),
                            LastSavedByUserID = c.String(nullable: false, maxLength: 25),
                            LastSavedSessionReference = c.String(nullable: false, maxLength: 25),
                            LastSavedReason = c.String(nullable: false, maxLength: 25),
                            LastSavedRemarks = c.String(),
                            LastSavedApplication = c.String(nullable: false, maxLength: 25),
                            LastSavedQualifier1 = c.String(),
                            LastSavedQualifier2 = c.String(),
                            LastSavedQualifier3 = c.String(),
                            LastSavedDocumentStatusActor = c.String(maxLength: 32),
                            LastSavedDocumentStatusReason = c.String(maxLength: 128),
                            LastSavedDocumentStatus = c.Single(),
                            IsActiveState = c.Boolean(nullable: false),
                        })
                .PrimaryKey(t => t.AdjustmentCategory_AdjustmentID);
            
            CreateTable(
                "dbo.tblRetrievedReason",
                c => new
                    {
                        RetrievedReasonID = c.String(nullable: false, maxLength: 128),
                        Description = c.String(nullable: false, maxLength: 100),
                        Remarks = c.String(maxLength: 4000),
                        BusinessID = c.String(maxLength: 25),
                        AdjustmentID = c.String(maxLength: 10),
                        CurrentVersion = c.String(maxLength: 25),
                        SeedVersion = c.Long(nullable: false),
                        DeletedOnSiteID = c.String(maxLength: 10),
                        Status = c.Single(nullable: false),
                        CreatedSiteID = c.String(nullable: false, maxLength: 25),
                        CreatedDate = c.Single(nullable: false),
                        CreatedByUserID = c.String(nullable: false, maxLength: 25),
                        CreatedSessionReference = c.String(nullable: false, maxLength: 25),
                        LastSavedDate = c.Single(nullable: false),
                        LastSavedByPositionID = c.String(nullable: false, maxLength: 25),
                        LastSavedByUserID = c.String(nullable: false, maxLength: 25),
                        LastSavedSessionReference = c.String(nullable: false, maxLength: 25),
                        LastSavedReason = c.String(nullable: false, maxLength: 25),
                        LastSavedRemarks = c.String(),
                        LastSavedApplication = c.String(nullable: false, maxLength: 25),
                        LastSavedQualifier1 = c.String(),
                        LastSavedQualifier2 = c.String(),
                        LastSavedQualifier3 = c.String(),
                        LastSavedDocumentStatusActor = c.String(maxLength: 32),
                        LastSavedDocumentStatusReason = c.String(maxLength: 128),
                        LastSavedDocumentStatus = c.Single(),
                    })
                .PrimaryKey(t => t.RetrievedReasonID);
            
            AlterColumn("dbo.tblValuable_Log", "BusinessID", c => c.String(maxLength: 25));
            AddForeignKey("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentCategoryID", "dbo.tblAdjustmentCategory");
            AddForeignKey("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentID", "dbo.tblAdjustment");
            AddForeignKey("dbo.tblRetrievedReason", "AdjustmentID", "dbo.tblAdjustment");
            AddForeignKey("dbo.tblValuable_Log", "ValuableID", "dbo.tblValuable");
            AddForeignKey("dbo.tblValuable_Log", "ValuableTypeID", "dbo.tblValuableType");
            CreateIndex("dbo.tblAdjustmentCategory_Adjustment", new[] { "AdjustmentCategoryID", "AdjustmentID" }, unique: true, name: "_dta_index_tblAdjustmentCategory_Adjustment_12_623738108__K6_K7_2");
            CreateIndex("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentCategoryID", name: "IX_AdcategoryId");
            CreateIndex("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentID", name: "IX_AdID");
            CreateIndex("dbo.tblRetrievedReason", "AdjustmentID", name: "IX_Adjustment");
            CreateIndex("dbo.tblValuable_Log", "ValuableTypeID", name: "IX_ValuableTypeID_ValuableLog");
            CreateIndex("dbo.tblValuable_Log", "ValuableID", name: "IX_ValuableID_ValuableLog");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.tblValuable_Log", "ValuableTypeID", "dbo.tblValuableType");
            DropForeignKey("dbo.tblValuable_Log", "ValuableID", "dbo.tblValuable");
            DropForeignKey("dbo.tblRetrievedReason", "AdjustmentID", "dbo.tblAdjustment");
            DropForeignKey("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentID", "dbo.tblAdjustment");
            DropForeignKey("dbo.tblAdjustmentCategory_Adjustment", "AdjustmentCategoryID", "dbo.tblAdjustmentCategory");
            DropIndex("dbo.tblValuable_Log", "IX_ValuableID_ValuableLog");
            DropIndex("dbo.tblValuable_Log", "IX_ValuableTypeID_ValuableLog");
            DropIndex("dbo.tblRetrievedReason", "IX_Adjustment");
            DropIndex("dbo.tblAdjustmentCategory_Adjustment", "IX_AdID");
            DropIndex("dbo.tblAdjustmentCategory_Adjustment", "IX_AdcategoryId");
            DropIndex("dbo.tblAdjustmentCategory_Adjustment", "_dta_index_tblAdjustmentCategory_Adjustment_12_623738108__K6_K7_2");
            AlterColumn("dbo.tblValuable_Log", "BusinessID", c => c.String(nullable: false, maxLength: 25));
            DropTable("dbo.tblRetrievedReason");
            DropTable("dbo.tblAdjustmentCategory_Adjustment");
        }

        #endregion
    }
}
