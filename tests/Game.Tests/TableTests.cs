/*
 * Checks the table loader: one test writes a small space-separated table into a temporary resource
 * root and reads it back, and the other checks that the shipped tables load with the expected
 * entries.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class TableTests
{
    [Fact]
    public void ColumnsAreReadAsTheirDeclaredTypes()
    {
        var root = Directory.CreateTempSubdirectory("res").FullName;
        Directory.CreateDirectory(Path.Combine(root, "DataExcel"));
        // Row one names the columns and row two gives their types; the rows after it are data,
        // keyed by the first column, so 7 and 8 become the two keys.
        File.WriteAllText(Path.Combine(root, "DataExcel", "sample.txt"),
            "id name rate list data skip\nint string float arr json other\n7 abc 1.5 1,2 [{\"id\":3}] x\n8 d 2 3 [] y\n");
        string old = Resources.root;
        // Resources.root is pointed at the temporary folder and restored in finally, with
        // Runtime.Reset on both sides, so the swap does not carry into other tests.
        Resources.root = root;
        try
        {
            Runtime.Reset();
            var table = new Dictionary<int, Dictionary<string, object>>();
            ReadExcelMgr.ReadExcel("sample", table);
            var row = table[7];
            Assert.Equal(7, row["id"]);
            Assert.Equal("abc", row["name"]);
            Assert.Equal(1.5f, row["rate"]);
            Assert.Equal(new[] { "1", "2" }, row["list"]);
            var json = (List<object>)row["data"];
            // JSON numbers come back as double, so the id is compared with 3.0 and not 3.
            Assert.Equal(3.0, ((Dictionary<string, object>)json[0])["id"]);
            Assert.False(row.ContainsKey("skip"));
            Assert.Equal(2, table.Count);
        }
        finally { Resources.root = old; Runtime.Reset(); }
    }

    [Fact]
    public void EveryTableLoadsAndTheStartingTypesHaveFourTiers()
    {
        var tables = TableDataMgr.Ins;
        foreach (int type in new[] { 1, 2, 3 }) Assert.Equal(4, tables.monsterType2Cards[type].Count);
        Assert.Equal(2, tables.shopItemType2Items[1].Count);
        Assert.Equal(3, tables.shopItemType2Items[2].Count);
        Assert.True(tables.maps.ContainsKey(7));
        Assert.True(tables.lvCost.ContainsKey(100));
        Assert.True(tables.strongCost.ContainsKey(100));
    }
}
