// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.DatabaseServices 中插件调用的成员，
// 以及 example/ 和测试建图要用的几个（new Polyline()、AddVertexAt、Closed、Elevation、Thickness、AppendEntity），和 example/ 传 lisp 整数参数用的 DxfCode.Int16。
// 事务直接交出活的对象，Commit 和 Dispose 什么都不做；Erase 只做标记，删除的对象不再被枚举和查到。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum DxfCode
    {
        Text = 1,
        Real = 40,
        Int16 = 70,
        Int32 = 90,
        Bool = 290
    }

    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextVerticalMid = 2
    }

    public struct ObjectId
    {
        internal readonly DBObject obj;

        internal ObjectId(DBObject obj)
        {
            this.obj = obj;
        }

        public RXClass ObjectClass => RXClass.GetClass(obj.GetType());

        public static bool operator ==(ObjectId a, ObjectId b) => a.obj == b.obj;

        public static bool operator !=(ObjectId a, ObjectId b) => a.obj != b.obj;

        public override bool Equals(object other) => other is ObjectId id && id == this;

        public override int GetHashCode() => obj == null ? 0 : obj.GetHashCode();

        /// <summary>句柄，十六进制</summary>
        public override string ToString() => obj == null ? "0" : obj.handle.ToString("X");
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase => Application.DocumentManager.MdiActiveDocument.Database;
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// This stub hands back the live object and ignores the mode. AutoCAD opens the object in
        /// that mode and refuses an erased one unless asked to open erased objects.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit() { }

        /// <summary>
        /// Nothing is undone here, unlike AutoCAD, where disposing a transaction that was not
        /// committed aborts its changes.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>新图形：图层“0”（当前层）、文字样式“Standard”、带模型空间的块表和命名对象字典</summary>
    public class Database
    {
        private long nextHandle = 0x10;

        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId Clayer { get; set; }

        internal BlockTableRecord ModelSpace => (BlockTableRecord)((BlockTable)BlockTableId.obj)[BlockTableRecord.ModelSpace].obj;

        public Database()
        {
            LayerTable layers = new LayerTable();
            LayerTableId = Add(layers);
            Clayer = layers.Add(new LayerTableRecord { Name = "0" });
            TextStyleTable styles = new TextStyleTable();
            TextStyleTableId = Add(styles);
            styles.Add(new TextStyleTableRecord { Name = "Standard" });
            BlockTable blocks = new BlockTable();
            BlockTableId = Add(blocks);
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            NamedObjectsDictionaryId = Add(new DBDictionary());
        }

        internal ObjectId Add(DBObject obj)
        {
            if (obj.Database == null)
            {
                obj.Database = this;
                obj.handle = nextHandle++;
            }
            return obj.ObjectId;
        }
    }

    public class DBObject : IDisposable
    {
        internal long handle;

        public Database Database { get; internal set; }

        public ObjectId ObjectId => Database == null ? new ObjectId() : new ObjectId(this);

        public bool IsErased { get; private set; }

        public void Erase()
        {
            IsErased = true;
        }

        public void UpgradeOpen() { }

        public void Dispose() { }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public Color Color { get; set; }
    }

    /// <summary>轻量多段线：顶点带凸度（bulge）</summary>
    public class Polyline : Entity
    {
        private readonly List<Point2d> points = new List<Point2d>();
        private readonly List<double> bulges = new List<double>();

        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public double Thickness { get; set; }
        public int NumberOfVertices => points.Count;

        /// <summary>
        /// This stub ignores the start and end widths, while AutoCAD stores them on the vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, pt);
            bulges.Insert(index, bulge);
        }

        public Point2d GetPoint2dAt(int index) => points[index];

        public double GetBulgeAt(int index) => bulges[index];

        /// <summary>凸度 b 的弧段：IsClockWise = b &lt; 0，起始角 0，终止角 |4·atan b|，半径 = 弦长 / (2·sin(终止角/2))</summary>
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            Point2d a = points[index], b = points[(index + 1) % points.Count];
            double chord = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            double angle = Math.Abs(4 * Math.Atan(bulges[index]));
            return new CircularArc2d(chord / (2 * Math.Sin(angle / 2)), 0, angle, bulges[index] < 0);
        }

        /// <summary>围成的面积，弧段所围的弓形也算在内</summary>
        public double Area
        {
            get
            {
                double area = 0;
                int n = points.Count;
                for (int i = 0; i < n; i++)
                {
                    Point2d a = points[i], b = points[(i + 1) % n];
                    area += (a.X * b.Y - b.X * a.Y) / 2;
                    if (bulges[i] != 0 && (Closed || i < n - 1))
                    {
                        CircularArc2d arc = GetArcSegment2dAt(i);
                        area += Math.Sign(bulges[i]) * arc.Radius * arc.Radius * (arc.EndAngle - Math.Sin(arc.EndAngle)) / 2;
                    }
                }
                return Math.Abs(area);
            }
        }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; }
        public string TextString { get; set; }
        public ObjectId TextStyleId { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; }
        public bool IsLocked { get; set; }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<Entity> entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(entity);
            return Database.Add(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(e => !e.IsErased).Select(e => e.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>符号表：名字不分大小写</summary>
    public class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        private IEnumerable<SymbolTableRecord> Live => records.Where(r => !r.IsErased);

        public bool Has(string name) => Live.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId this[string name] => Live.First(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)).ObjectId;

        public ObjectId Add(SymbolTableRecord record)
        {
            records.Add(record);
            return Database.Add(record);
        }

        public IEnumerator<ObjectId> GetEnumerator() => Live.Select(r => r.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : SymbolTable { }

    public class TextStyleTable : SymbolTable { }

    public class BlockTable : SymbolTable { }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, DBObject> entries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) => entries.TryGetValue(key, out DBObject obj) && !obj.IsErased;

        public ObjectId GetAt(string key) => entries[key].ObjectId;

        /// <summary>同名的条目被替换</summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            entries[key] = value;
            return Database.Add(value);
        }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class ResultBuffer : IDisposable
    {
        private readonly TypedValue[] values;

        public ResultBuffer(params TypedValue[] values)
        {
            this.values = values;
        }

        public TypedValue[] AsArray() => (TypedValue[])values.Clone();

        public void Dispose() { }
    }

    public struct TypedValue
    {
        public object Value { get; }

        /// <summary>
        /// This stub drops the type code, unlike AutoCAD, whose TypedValue keeps it as TypeCode.
        /// </summary>
        public TypedValue(int typeCode, object value)
        {
            Value = value;
        }
    }
}
