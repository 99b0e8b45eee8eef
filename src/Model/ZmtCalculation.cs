using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Measure;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Common.ReadWriteAttributes;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Product.Zonemeter.Model
{
    public enum ZmtCalculationType { Area, Volume, Perimeter }

    public enum ZmtCalculationOperator { Plus, Minus }
}
