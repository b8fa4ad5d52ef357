/*
 * Table of LevelData keyed by level id whose validation also checks the level's end conditions
 * against its saved grid.
 */
namespace BrivoRo.Animo.Data.Database.Tables
{
    public class LevelTable : Table<string, LevelData>
    {
        public LevelTable(AnimoDatabase database) : base(database) { }
        
        public override void Validate(LevelData data)
        {
            base.Validate(data);
            // Table.Update runs this before storing, so a throw here keeps the level out of the
            // table and off disk.
            data.EndConditions.Validate(data.SavedGrid);
        }

        protected override string GetId(LevelData value)
        {
            return value.Id;
        }
    }
}
