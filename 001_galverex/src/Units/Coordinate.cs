/*
 * Models a six-component pose: three translations of type TDim and three rotations of type TRot,
 * each a unit object whose ValueSI holds the number. NaN in a component marks it as unset.
 * CoordinateTypeConverter parses "axis=value" text into a Coordinate, calling each unit's
 * FromString, and writes it back through each unit's ToString. CoordinateObjectConverter wraps
 * that converter so a property grid can expand the axes and rebuild the object from edited
 * sub-values. The arithmetic and comparison operators work component by component on the SI values
 * and build their results through the private double constructor.
 */
using System;
using System.ComponentModel;
using System.Collections;
using galverex.Geometry;
using System.Globalization;
using System.Xml.Serialization;

namespace galverex.Units
{
  #region CoordinateObjectConvertor

  public class CoordinateObjectConverter<TDim, TRot> : TypeConverters.ExpandableTypeConverter<CoordinateTypeConverter<TDim, TRot>>
      where TDim : IUnit, new() where TRot : IUnit, new()
  {
    /// <summary>
    /// Returning true tells the component model to rebuild the coordinate through CreateInstance
    /// whenever a sub-property is edited, instead of changing it in place.
    /// </summary>
    public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
    {
      return true;
    }
    public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
    {
      // Looks up the edited values under the names X, Y, Z, RotX, RotY and RotZ. It casts the
      // first three to TDim and the rotations to TRot.
      return (new Coordinate<TDim, TRot>((TDim)propertyValues["X"]!, (TDim)propertyValues["Y"]!, (TDim)propertyValues["Z"]!, (TRot)propertyValues["RotX"]!, (TRot)propertyValues["RotY"]!, (TRot)propertyValues["RotZ"]!));
    }
  }

  #endregion

  #region CoordinateTypeConvertor

  public class CoordinateTypeConverter<T1, T2> : TypeConverters.TypeConverter
      where T1 : IUnit, new() where T2 : IUnit, new()
  {
    public CoordinateTypeConverter()
      : base(typeof(Coordinate<T1, T2>), NamingConvention.PrettyName)
    {
    }

    /// <summary>
    /// Only lower-case names match, which is why ConvertFromString lower-cases every token before
    /// calling this.
    /// </summary>
    static private bool IsAxis(string str)
    {
      if ((str == "x") || (str == "y") || (str == "z") || (str == "rotx") || (str == "roty") || (str == "rotz"))
      {
        return (true);
      }
      return (false);
    }

    /// <summary>
    /// Returns the unit parsed from the token at index. The out offset tells the caller how many
    /// tokens were used.
    /// </summary>
    static private TUnit CreateUnit<TUnit>(string[] items, int index, out int offset)
      where TUnit : IUnit, new()
    {
      string str = string.Empty;
      // A value written as "5 mm" is split into the tokens "5" and "mm". The next token is joined
      // on unless this is the last token or the next one is an axis name; otherwise the token is
      // used alone.
      if ((index >= items.Length - 1) || IsAxis(items[index + 1]))
      {
        str = items[index];
        offset = 1;
      }
      else
      {
        str = items[index] + items[index + 1];
        offset = 2;
      }

      TUnit l = new TUnit();
      l.FromString(str);
      return (l);
    }

    public override object ConvertFromString(string value)
    {
      // Splitting on both spaces and '=' makes "X=5" and "X = 5" give the same tokens, and
      // RemoveEmptyEntries drops the gaps.
      string[] components = value.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < components.Length; i++)
      {
        components[i] = components[i].Trim().ToLower();
      }

      Coordinate<T1, T2> c = new Coordinate<T1, T2>();

      // The loop stops one token early, so a trailing axis name with no value after it is ignored.
      for (int i = 0; i < components.Length - 1; i++)
      {
        int offset = 0;
        switch (components[i])
        {
          case "x":
            c.X = CreateUnit<T1>(components, i + 1, out offset);
            break;

          case "y":
            c.Y = CreateUnit<T1>(components, i + 1, out offset);
            break;

          case "z":
            c.Z = CreateUnit<T1>(components, i + 1, out offset);
            break;

          case "rotx":
            c.RotX = CreateUnit<T2>(components, i + 1, out offset);
            break;

          case "roty":
            c.RotY = CreateUnit<T2>(components, i + 1, out offset);
            break;

          case "rotz":
            c.RotZ = CreateUnit<T2>(components, i + 1, out offset);
            break;
          default:
            // Unknown tokens are skipped one at a time, without the offset jump.
            continue;
        }
        // Skips past the tokens the value used. For example, "X=5 mm Y=2" gives the tokens x, 5,
        // mm, y, 2. At i=0, "5mm" is parsed with offset 2, so i becomes 2 and the loop's increment
        // moves it to 3, which is "y". There "2" is the last token, so it is used alone. Axes that
        // never appear keep the NaN from the default constructor.
        i += offset;
      }

      return (c);
    }

    /// <summary>
    /// Writes only the components that are set, in the order X, Y, Z, RotX, RotY, RotZ. A
    /// coordinate with every component NaN becomes an empty string.
    /// </summary>
    public override string ConvertToString(object obj)
    {
      if (obj is Coordinate<T1, T2> c)
      {
        string tmp = string.Empty;

        if (!c.X.IsNan)
        {
          // Formats the unit object through its own ToString. When that prints "value unit", the
          // space is split again on parsing and CreateUnit joins the two tokens back together.
          tmp += string.Format(CultureInfo.InvariantCulture, " X={0}", c.X);
        }
        if (!c.Y.IsNan)
        {
          tmp += string.Format(CultureInfo.InvariantCulture, " Y={0}", c.Y);
        }
        if (!c.Z.IsNan)
        {
          tmp += string.Format(CultureInfo.InvariantCulture, " Z={0}", c.Z);
        }
        if (!c.RotX.IsNan)
        {
          tmp += string.Format(CultureInfo.InvariantCulture, " RotX={0}", c.RotX);
        }
        if (!c.RotY.IsNan)
        {
          tmp += string.Format(CultureInfo.InvariantCulture, " RotY={0}", c.RotY);
        }
        if (!c.RotZ.IsNan)
        {
          tmp += string.Format(CultureInfo.InvariantCulture, " RotZ={0}", c.RotZ);
        }
        return tmp.Trim();
      }
      else
      {
        throw new ArgumentException("Coordinate expected.");
      }
    }
  }

  #endregion

  #region Coordinate

  [Serializable]
  public class Coordinate<TDim, TRot> where TDim : IUnit where TRot : IUnit
  {
    #region Constructors
    /// <summary>
    /// Marks all six components as NaN. This is the starting point for ConvertFromString, which
    /// then fills in only the axes it finds.
    /// </summary>
    public Coordinate()
    {
      _x.ValueSI = Double.NaN;
      _y.ValueSI = Double.NaN;
      _z.ValueSI = Double.NaN;
      _rotX.ValueSI = Double.NaN;
      _rotY.ValueSI = Double.NaN;
      _rotZ.ValueSI = Double.NaN;
    }

    /// <summary>
    /// Sets the translation only and leaves the three rotations unset.
    /// </summary>
    public Coordinate(TDim x, TDim y, TDim z)
    {
      _x = x;
      _y = y;
      _z = z;
      _rotX.ValueSI = Double.NaN;
      _rotY.ValueSI = Double.NaN;
      _rotZ.ValueSI = Double.NaN;
    }

    /// <summary>
    /// Writes raw SI values straight into each component's ValueSI. Every operator builds its
    /// result through this constructor.
    /// </summary>
    private Coordinate(double x, double y, double z, double rotX, double rotY, double rotZ)
    {
      _x.ValueSI = x;
      _y.ValueSI = y;
      _z.ValueSI = z;
      _rotX.ValueSI = rotX;
      _rotY.ValueSI = rotY;
      _rotZ.ValueSI = rotZ;
    }

    /// <summary>
    /// Chains to the translation constructor, then replaces the NaN rotations it set with the given
    /// ones.
    /// </summary>
    public Coordinate(TDim x, TDim y, TDim z, TRot rotX, TRot rotY, TRot rotZ)
      : this(x, y, z)
    {
      _rotX = rotX;
      _rotY = rotY;
      _rotZ = rotZ;
    }

    /// <summary>
    /// The array needs at least six entries, read as X, Y, Z, RotX, RotY, RotZ in SI. A shorter
    /// array throws IndexOutOfRangeException.
    /// </summary>
    public Coordinate(double[] values)
    {
      _x.ValueSI = values[0];
      _y.ValueSI = values[1];
      _z.ValueSI = values[2];
      _rotX.ValueSI = values[3];
      _rotY.ValueSI = values[4];
      _rotZ.ValueSI = values[5];
    }

    /// <summary>
    /// Copies the point's X, Y and Z in as SI values and leaves the rotations unset.
    /// </summary>
    public Coordinate(Point3D point)
    {
      _x.ValueSI = point.X;
      _y.ValueSI = point.Y;
      _z.ValueSI = point.Z;
      _rotX.ValueSI = Double.NaN;
      _rotY.ValueSI = Double.NaN;
      _rotZ.ValueSI = Double.NaN;
    }

    #endregion

    #region public members
    public TDim X
    {
      get
      {
        return (_x);
      }
      set
      {
        _x = value;
      }
    }

    public TDim Y
    {
      get
      {
        return (_y);
      }
      set
      {
        _y = value;
      }
    }

    public TDim Z
    {
      get
      {
        return (_z);
      }
      set
      {
        _z = value;
      }
    }
    public TRot RotX
    {
      get
      {
        return (_rotX);
      }
      set
      {
        _rotX = value;
      }
    }
    public TRot RotY
    {
      get
      {
        return (_rotY);
      }
      set
      {
        _rotY = value;
      }
    }
    public TRot RotZ
    {
      get
      {
        return (_rotZ);
      }
      set
      {
        _rotZ = value;
      }
    }

    /// <summary>
    /// Is true only when all six components are NaN, meaning nothing at all is set.
    /// </summary>
    public bool IsAllNaN()
    {
      return ((_x.IsNan) && (_y.IsNan) && (_z.IsNan) && (_rotX.IsNan) && (_rotY.IsNan) && (_rotZ.IsNan));
    }

    /// <summary>
    /// Determines if any component of a <see cref="Coordinate"/> is NaN
    /// </summary>
    /// <returns>A <see cref="BoolCoordinate"/> instance where each member is true if the
    /// corresponding <see cref="Coordinate"/> member is NaN.</returns>
    public BoolCoordinate IsNaN()
    {
      return (new BoolCoordinate() { X = _x.IsNan, Y = _y.IsNan, Z = _z.IsNan, RotX = _rotX.IsNan, RotY = _rotY.IsNan, RotZ = _rotZ.IsNan });
    }

    /// <summary>
    /// Determines if any component of the <see cref="Coordinate"/> is a number (not NaN)
    /// </summary>
    /// <returns>A <see cref="BoolCoordinate"/> instance where each member is true if the
    /// corresponding <see cref="Coordinate"/> member is a number (not NaN).</returns>
    public BoolCoordinate IsNumber()
    {
      return (!IsNaN());
    }

    #endregion

    #region operators

    /// <summary>
    /// Passes only the six SI values on to the non-generic Coordinate.
    /// </summary>
    public static implicit operator Coordinate(Coordinate<TDim, TRot> c)
    {
      return (new Coordinate(c._x.ValueSI, c._y.ValueSI, c._z.ValueSI, c._rotX.ValueSI, c._rotY.ValueSI, c._rotZ.ValueSI));
    }

    /// <summary>
    /// Adds component by component. A NaN in either operand keeps that component NaN, so 1 plus
    /// unset stays unset.
    /// </summary>
    public static Coordinate<TDim, TRot> operator +(Coordinate<TDim, TRot> leftHand, Coordinate<TDim, TRot> rightHand)
    {
      return (new Coordinate<TDim, TRot>(rightHand._x.ValueSI + leftHand._x.ValueSI, rightHand._y.ValueSI + leftHand._y.ValueSI, rightHand._z.ValueSI + leftHand._z.ValueSI,
                                        rightHand._rotX.ValueSI + leftHand._rotX.ValueSI, rightHand.RotY.ValueSI + leftHand.RotY.ValueSI, rightHand.RotZ.ValueSI + leftHand.RotZ.ValueSI));
    }

    /// <summary>
    /// Scales every component, rotations included, by the same factor.
    /// </summary>
    public static Coordinate<TDim, TRot> operator *(Coordinate<TDim, TRot> c, double val)
    {
      return (new Coordinate<TDim, TRot>(c._x.ValueSI * val, c._y.ValueSI * val, c._z.ValueSI * val,
                                        c._rotX.ValueSI * val, c.RotY.ValueSI * val, c.RotZ.ValueSI * val));
    }

    public static Coordinate<TDim, TRot> operator *(double val, Coordinate<TDim, TRot> c)
    {
      return (new Coordinate<TDim, TRot>(c._x.ValueSI * val, c._y.ValueSI * val, c._z.ValueSI * val,
                                        c._rotX.ValueSI * val, c.RotY.ValueSI * val, c.RotZ.ValueSI * val));
    }

    /// <summary>
    /// Multiplies component by component rather than giving a dot or cross product.
    /// </summary>
    public static Coordinate<TDim, TRot> operator *(Coordinate<TDim, TRot> c, Coordinate<TDim, TRot> val)
    {
      return (new Coordinate<TDim, TRot>(c._x.ValueSI * val._x.ValueSI, c._y.ValueSI * val._y.ValueSI, c._z.ValueSI * val._z.ValueSI,
                                        c._rotX.ValueSI * val._rotX.ValueSI, c.RotY.ValueSI * val.RotY.ValueSI, c.RotZ.ValueSI * val.RotZ.ValueSI));
    }


    /// <summary>
    /// Follows IEEE division, so dividing by 0 gives infinity for non-zero components and NaN for
    /// zero ones.
    /// </summary>
    public static Coordinate<TDim, TRot> operator /(Coordinate<TDim, TRot> c, double val)
    {
      return (new Coordinate<TDim, TRot>(c._x.ValueSI / val, c._y.ValueSI / val, c._z.ValueSI / val,
                                        c._rotX.ValueSI / val, c.RotY.ValueSI / val, c.RotZ.ValueSI / val));
    }

    public static Coordinate<TDim, TRot> operator /(Coordinate<TDim, TRot> c, Coordinate<TDim, TRot> val)
    {
      return (new Coordinate<TDim, TRot>(c._x.ValueSI / val._x.ValueSI, c._y.ValueSI / val._y.ValueSI, c._z.ValueSI / val._z.ValueSI,
                                        c._rotX.ValueSI / val._rotX.ValueSI, c.RotY.ValueSI / val.RotY.ValueSI, c.RotZ.ValueSI / val.RotZ.ValueSI));
    }

    public static Coordinate<TDim, TRot> operator -(Coordinate<TDim, TRot> leftHand, Coordinate<TDim, TRot> rightHand)
    {
      return (new Coordinate<TDim, TRot>(leftHand._x.ValueSI - rightHand._x.ValueSI, leftHand._y.ValueSI - rightHand._y.ValueSI, leftHand._z.ValueSI - rightHand._z.ValueSI,
                                        leftHand._rotX.ValueSI - rightHand._rotX.ValueSI, leftHand.RotY.ValueSI - rightHand.RotY.ValueSI, leftHand.RotZ.ValueSI - rightHand.RotZ.ValueSI));
    }

    /// <summary>
    /// Returns one flag per component. Any comparison involving NaN is false, so unset components
    /// always report false.
    /// </summary>
    public static BoolCoordinate operator >(Coordinate<TDim, TRot> leftHand, Coordinate<TDim, TRot> rightHand)
    {
      return (new BoolCoordinate(false) { X = leftHand._x.ValueSI > rightHand._x.ValueSI, Y = leftHand._y.ValueSI > rightHand._y.ValueSI, Z = leftHand._z.ValueSI > rightHand._z.ValueSI,
                                          RotX = leftHand._rotX.ValueSI > rightHand._rotX.ValueSI, RotY = leftHand._rotY.ValueSI > rightHand._rotY.ValueSI, RotZ = leftHand._rotZ.ValueSI > rightHand._rotZ.ValueSI });
    }

    public static BoolCoordinate operator <(Coordinate<TDim, TRot> leftHand, Coordinate<TDim, TRot> rightHand)
    {
      return (new BoolCoordinate(false) { X = leftHand._x.ValueSI < rightHand._x.ValueSI, Y = leftHand._y.ValueSI < rightHand._y.ValueSI, Z = leftHand._z.ValueSI < rightHand._z.ValueSI,
                                          RotX = leftHand._rotX.ValueSI < rightHand._rotX.ValueSI, RotY = leftHand._rotY.ValueSI < rightHand._rotY.ValueSI, RotZ = leftHand._rotZ.ValueSI < rightHand._rotZ.ValueSI });
    }

    /// <summary>
    /// Negates all six components; a NaN component stays NaN.
    /// </summary>
    public static Coordinate<TDim, TRot> operator -(Coordinate<TDim, TRot> c)
    {
      return (new Coordinate<TDim, TRot>(-c._x.ValueSI, -c._y.ValueSI, -c._z.ValueSI, -c._rotX.ValueSI, -c._rotY.ValueSI, -c._rotZ.ValueSI));
    }

    /// <summary>
    /// Uses the same order as the double[] constructor, so converting to an array and back keeps
    /// the SI values.
    /// </summary>
    public static implicit operator double[](Coordinate<TDim, TRot> c)
    {
      return (new double[] { c._x.ValueSI, c._y.ValueSI, c._z.ValueSI, c._rotX.ValueSI, c._rotY.ValueSI, c._rotZ.ValueSI });
    }

    /// <summary>
    /// Returns X, Y and Z in SI.
    /// </summary>
    public double[] GetTranslation()
    {
      return (new double[] { _x.ValueSI, _y.ValueSI, _z.ValueSI });
    }

    /// <summary>
    /// Returns RotX, RotY and RotZ in SI.
    /// </summary>
    public double[] GetRotation()
    {
      return (new double[] { _rotX.ValueSI, _rotY.ValueSI, _rotZ.ValueSI });
    }
    #endregion

    #region private members
    /// <summary>
    /// Translation components, each of the unit type TDim.
    /// </summary>
    private TDim _x;
    private TDim _y;
    private TDim _z;
    /// <summary>
    /// Rotation components, each of the unit type TRot.
    /// </summary>
    private TRot _rotX;
    private TRot _rotY;
    private TRot _rotZ;
    #endregion
  }

  #endregion
}
