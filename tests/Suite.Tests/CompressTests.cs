/*
 * Round-trips data through the Compress library: a DataTable through Impex export and import, and
 * byte arrays through the LZSS encoder and decoder.
 */
using System;
using System.Data;
using System.IO;
using Compress;
using Compress.Lzss;
using Xunit;

public class CompressTests
{
	[Fact]
	public void DataTableExportedAndImportedThroughImpexComesBackEqual()
	{
		DataTable dt = new DataTable("Devices");
		dt.Columns.Add("id", typeof(int));
		dt.Columns.Add("name", typeof(string));
		for(int i = 0; i < 200; i++)
			dt.Rows.Add(i, "Датчик давления " + i);
		// Neither folder exists yet; the test expects ExportData to succeed, shown by an empty
		// string, and the file to be readable afterwards.
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sub", "devices.datatable");
		Assert.Equal("", new Impex().ExportData(dt, path));
		DataTable back = (DataTable)new Impex().ImportData(path);
		Assert.Equal(200, back.Rows.Count);
		Assert.Equal("Датчик давления 199", back.Rows[199]["name"]);
	}

	[Fact]
	public void LzssRestoresRunsLongerThanAMatchAndRandomBytes()
	{
		// A fixed seed keeps the random half the same on every run.
		Random r = new Random(7);
		byte[] data = new byte[20000];
		for(int i = 0; i < data.Length; i++)
			data[i] = i < 10000 ? (byte)(i % 3 == 0 ? 0x20 : 'a') : (byte)r.Next(256);
		byte[] packed = lzss.Encode(data);
		Assert.True(packed.Length < data.Length);
		Assert.Equal(data, lzss.Decode(packed));
		// Empty input must encode and decode back to empty.
		Assert.Empty(lzss.Decode(lzss.Encode(new byte[0])));
	}
}
