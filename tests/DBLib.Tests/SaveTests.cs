/*
 * Checks InsertOrUpdateRecord and LoadRecord. One form of InsertOrUpdateRecord takes a table, a
 * key column, an id and values from parameters or a DataRow. A mapped form reads the Table and
 * Column attributes of a class. The tests expect id 0 to get a new id and the true flag to insert
 * under the given id. A nonzero id updates its row or, when none exists, inserts under it.
 * LoadRecord needs exactly one row for the key and converts column values to each property's type.
 */
using System;
using cz.belletix.db;
using cz.belletix.db.Mapping;
using Xunit;

namespace DBLib.Tests
{
    [Table("item", "id")]
    public class Item
    {
        [Column("name")] public string Name { get; set; }
        [Column("parent_id")] public long? Parent { get; set; }
        /// <summary>
        /// A Column attribute without a name maps the column named like the property, here amount.
        /// </summary>
        [Column] public decimal amount { get; set; }
        [Column("score")] public double? Score { get; set; }
        [Column("qty")] public int Quantity { get; set; }
        [Column("created")] public DateTime? Created { get; set; }
        [Column("data")] public byte[] Data { get; set; }
    }

    /// <summary>The same columns as the other types that LoadRecord fills.</summary>
    [Table("item", "id")]
    public class ItemOtherTypes
    {
        [Column("parent_id")] public long Parent { get; set; }
        [Column("amount")] public decimal? Amount { get; set; }
        [Column("score")] public double Score { get; set; }
        [Column("qty")] public int? Quantity { get; set; }
        [Column("created")] public DateTime Created { get; set; }
    }

    /// <summary>
    /// Maps qty to a bool, a type that LoadRecord rejects.
    /// </summary>
    [Table("item", "id")]
    public class ItemWithFlag
    {
        [Column("qty")] public bool Flag { get; set; }
    }

    /// <summary>Maps the same table by parent, so a parent with two children gives two rows.</summary>
    [Table("item", "parent_id")]
    public class ItemByParent
    {
        [Column("name")] public string Name { get; set; }
    }

    public class SaveTests
    {
        [Fact]
        public void InsertsWithANewIdUpdatesAndAlwaysInserts()
        {
            var db = Connections.WithFamily("ORACLE");
            var pc = new ParameterCollection(db);
            pc.Add("name", "Fay");
            long id = db.InsertOrUpdateRecord("item", "item", "id", 0, pc);
            // The new id is expected above 1000, clear of the fixed ids 1 to 5.
            Assert.True(id > 1000);
            pc = new ParameterCollection(db);
            pc.Add("name", "Gus");
            // An existing id updates its row and is returned unchanged, so Fay becomes Gus.
            Assert.Equal(id, db.InsertOrUpdateRecord("item", "item", "id", id, pc));
            pc = new ParameterCollection(db);
            pc.Add("name", "Hal");
            // The true flag inserts under the given id 100 instead of generating one.
            Assert.Equal(100, db.InsertOrUpdateRecord("item", "item", "id", 100, true, pc));
            pc = new ParameterCollection(db);
            pc.Add("name", "Ida");
            // No row has id 200, and without the flag the record is still inserted under 200.
            Assert.Equal(200, db.InsertOrUpdateRecord("item", "item", "id", 200, pc));
            // The rows come in id order: Hal at 100, Ida at 200, and Gus above 1000.
            Assert.Equal(new object[] { "Hal", "Ida", "Gus" }, db.GetDataTable("select name from item where id > 5 order by id", null).Column("name"));

            var row = db.GetDataTable("select * from item where id = 4", null).Rows[0];
            row["name"] = "Dana";
            // Values can come from a DataRow; writing row 4 back updates its name.
            Assert.Equal(4, db.InsertOrUpdateRecord("item", "item", "id", 4, row));
            // With id 0 and the flag, the same row is inserted again under a new id, so two Dana
            // rows exist.
            long copy = db.InsertOrUpdateRecord("item", "item", "id", 0, true, row);
            Assert.Equal(new object[] { "Dana", "Dana" }, db.GetDataTable("select name from item where id in (4, " + copy + ")", null).Column("name"));
        }

        [Fact]
        public void SavesAndLoadsMappedObjectsWithNulls()
        {
            var db = Connections.WithFamily("ORACLE");
            var saved = new Item { Name = "Ivy", Parent = 1, amount = 12.5M, Score = 0.25, Quantity = 3, Created = new DateTime(2026, 3, 4, 5, 6, 7), Data = new byte[] { 1, 2 } };
            long id = db.InsertOrUpdateRecord(saved, 0, false);
            var loaded = new Item();
            db.LoadRecord(loaded, id);
            // All the property types come back as saved, including the nullable ones holding
            // values.
            Assert.Equal(new object[] { "Ivy", 1L, 12.5M, 0.25, 3, saved.Created }, new object[] { loaded.Name, loaded.Parent, loaded.amount, loaded.Score, loaded.Quantity, loaded.Created });
            Assert.Equal(saved.Data, loaded.Data);
            var other = new ItemOtherTypes();
            db.LoadRecord(other, id);
            // The same columns load into other types: long, double and DateTime without
            // nullability, and decimal and int as nullable.
            Assert.Equal(new object[] { 1L, 12.5M, 0.25, 3, saved.Created.Value }, new object[] { other.Parent, other.Amount, other.Score, other.Quantity, other.Created });

            // An object with only Name set overwrites the row; null properties become database
            // nulls, while amount and Quantity save their default 0.
            db.InsertOrUpdateRecord(new Item { Name = "Ivo" }, id, false);
            db.LoadRecord(loaded, id);
            Assert.Equal(new object[] { "Ivo", null, 0M, null, 0, null, null }, new object[] { loaded.Name, loaded.Parent, loaded.amount, loaded.Score, loaded.Quantity, loaded.Created, loaded.Data });
            db.LoadRecord(other, id);
            // A null column gives a non-nullable property its type's default, such as 0 or
            // DateTime.MinValue.
            Assert.Equal(new object[] { 0L, 0M, 0.0, 0, DateTime.MinValue }, new object[] { other.Parent, other.Amount, other.Score, other.Quantity, other.Created });
            Assert.Contains("Invalid type Boolean", Assert.Throws<Exception>(() => db.LoadRecord(new ItemWithFlag(), id)).Message);

            // The number in the message is the count of rows found; no row has key 999, so it is
            // 0.
            Assert.Contains("Object not loaded! 0", Assert.Throws<Exception>(() => db.LoadRecord(new Item(), 999)).Message);
            // Keyed by parent_id, key 1 matches both children, so loading fails with 2.
            Assert.Contains("Object not loaded! 2", Assert.Throws<Exception>(() => db.LoadRecord(new ItemByParent(), 1)).Message);
        }
    }
}
