/*
 * Fills the static registries of ParameterNode, which the serialization layer uses to map stored
 * names and text to .NET types. The single override runs these steps in order: redirects for
 * legacy namespace names, a scan of this module's Assembly for serializable types, explicit
 * registration of generic type definitions, one enum, a long list of type converters, and finally
 * the translator. Most scalar and geometry converters are registered twice, once alone and once
 * wrapped in an array converter. Nothing is returned or stored on the instance; the only effects
 * are the calls on ParameterNode and the Translator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using galverex.Collections;
using galverex.Geometry;
using galverex.Geometry.Transform2D;
using galverex.Matrices;
using galverex.Serialization.ParameterNodes;
using galverex.StringManipulations;
using galverex.StringManipulations.Separators;
using galverex.TypeConverters;
using galverex.Units;
using NamingConvention = galverex.TypeConverters.TypeConverter.NamingConvention;

namespace galverex.Core;

/// <summary>
/// Hooks into the ModuleInitializer base through its OnInitialize override and its inherited
/// Assembly property. It is sealed and internal, so nothing outside this assembly can create it or
/// change its registration order.
/// </summary>
internal sealed class LibraryInitializer : ModuleInitializer
{
		/// <summary>
		/// NoInlining keeps OnInitialize as its own stack frame, and NoOptimization stops the JIT
		/// from optimising its body. The method holds no state of its own. It fills ParameterNode's
		/// tables and sets the translator language. A redirect, type or converter left out here is
		/// not registered by anything else in this method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		protected override void OnInitialize()
		{
			// Saved data that still names the retired namespaces "galverex.Core", "galverex.Basic"
			// and "galverex.Root" is mapped to the namespace of ModuleInitializer. The target
			// comes from typeof rather than a literal, so it follows the type if that namespace
			// changes.
			ParameterNode.RegisterNamespaceRedirect("galverex.Core", typeof(ModuleInitializer).Namespace);
			ParameterNode.RegisterNamespaceRedirect("galverex.Basic", typeof(ModuleInitializer).Namespace);
			ParameterNode.RegisterNamespaceRedirect("galverex.Root", typeof(ModuleInitializer).Namespace);
			// The old "galverex.ParameterNodes" prefix is mapped to the namespace ParameterNode
			// lives in now. Remove a redirect and any file that still uses that name stops
			// resolving.
			ParameterNode.RegisterNamespaceRedirect("galverex.ParameterNodes", typeof(ParameterNode).Namespace);

			// Register all serializable types
			ParameterNode.RegisterAllSerializableTypes(Assembly);

			// Register all types here from galverex.Core as generics must only be defined here
			ParameterNode.RegisterSerializableType(typeof(galverex.Units.Point<>));
			// Each typeof with empty angle brackets names an open generic type definition, not a
			// closed form such as Size<int>. The library generics and the BCL types that follow
			// are registered the same way.
			ParameterNode.RegisterSerializableType(typeof(galverex.Units.Size<>));
			ParameterNode.RegisterSerializableType(typeof(AdvancedBindingList<>));
			ParameterNode.RegisterSerializableType(typeof(TupleDictionary<,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleDictionary<,,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleDictionary<,,,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleList<,>));
			ParameterNode.RegisterSerializableType(typeof(TupleList<,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleList<,,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleList<,,,,>));
			ParameterNode.RegisterSerializableType(typeof(TupleList<,,,,,>));
			// The standard collection definitions (Dictionary, List, HashSet and BindingList) are
			// registered explicitly next to the library's own generic collections.
			ParameterNode.RegisterSerializableType(typeof(Dictionary<,>));
			ParameterNode.RegisterSerializableType(typeof(List<>));
			// The Tuple definitions cover one through eight type parameters. The eight-parameter
			// form is the one whose last argument holds a nested rest tuple.
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<>));
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<,>));
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<,,>));
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<,,,>));
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<,,,,>));
			ParameterNode.RegisterSerializableType(typeof(System.Tuple<,,,,,>));
			ParameterNode.RegisterSerializableType(typeof(Tuple<,,,,,,>));
			ParameterNode.RegisterSerializableType(typeof(Tuple<,,,,,,,>));
			ParameterNode.RegisterSerializableType(typeof(HashSet<>));
			ParameterNode.RegisterSerializableType(typeof(BindingList<>));

			// Register SearchOption
			ParameterNode.TryRegisterEnumType<SearchOption>();

			// Register all type converter
			ParameterNode.RegisterTypeConverter<VersionTypeConverter>(false);

			// Register type converter for System.Guid
			ParameterNode.RegisterTypeConverter(new GuidTypeConverter(), false);

			// Register type converters for default data types for single values and their arrays/lists
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.ByteTypeConverter(), false);
			// Scalars follow a fixed pattern: register the plain converter, then an
			// ArrayTypeConverter that wraps its own new instance of the same converter, passing
			// the text ";" and NamingConvention.Name. The two registrations do not share a
			// converter object.
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.ByteTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.SByteTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.SByteTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.CharTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.CharTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.IntTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.IntTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.UIntTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.UIntTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.Int16TypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.Int16TypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.UInt16TypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.UInt16TypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.Int64TypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.Int64TypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.UInt64TypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.UInt64TypeConverter(), ";", NamingConvention.Name), false);
			// String gets the same plain-plus-array pair as the numeric types.
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.StringTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.StringTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.BooleanTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.BooleanTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.FloatTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.FloatTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.DoubleTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.DoubleTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.DecimalTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.DecimalTypeConverter(), ";", NamingConvention.Name), false);
			// DateTime and TimeSpan close the list of primitive-like types, again each with an
			// array wrapper built with ";" and NamingConvention.Name.
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.DateTimeTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.DateTimeTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.TimeSpanTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.TimeSpanTypeConverter(), ";", NamingConvention.Name), false);

			// MarginsTypeConverter is written without a qualifier, unlike its neighbours, because
			// its simple name resolves without ambiguity through the imports.
			ParameterNode.RegisterTypeConverter(new MarginsTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new MarginsTypeConverter(), ";", NamingConvention.Name), false);

			// The qualifier galverex.TypeConverters is needed here. The same simple names also
			// exist in galverex.Geometry and galverex.Units, and all of them are imported, so a
			// bare name would be ambiguous.
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.RectangleTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.RectangleTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.RectangleFTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.RectangleFTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.PointTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.PointTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.PointFTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.PointFTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.SizeTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.SizeTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.SizeFTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.SizeFTypeConverter(), ";", NamingConvention.Name), false);

			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.ColorTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.ColorTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.BitmapTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.BitmapTypeConverter(), ";", NamingConvention.Name), false);
			// RuntimeTypeTypeConverter is registered without an array wrapper, unlike the Color,
			// Bitmap and Font converters around it.
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.RuntimeTypeTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.TypeConverters.FontTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.TypeConverters.FontTypeConverter(), ";", NamingConvention.Name), false);
			// The unit converters for Distance through Ratio are registered only in single-value
			// form. No array wrapper is created for any of them here.
			ParameterNode.RegisterTypeConverter(new DistanceUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AngleUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AccelerationUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new SpeedUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new DurationUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AngularSpeedUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new MassUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AreaUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ForceUnitTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new RatioUnitTypeConverter(), false);
			// These are closed generics, so only the Distance/Angle and Speed/AngularSpeed
			// pairings get a coordinate converter from this method.
			ParameterNode.RegisterTypeConverter(new CoordinateTypeConverter<Distance, Angle>(), false);
			ParameterNode.RegisterTypeConverter(new CoordinateTypeConverter<Speed, AngularSpeed>(), false);
			// The galverex.Units qualifier selects the generic unit-based point and size
			// converters, as opposed to the non-generic galverex.TypeConverters ones registered
			// earlier. Point gets Distance and Speed forms, while Size gets only Distance.
			ParameterNode.RegisterTypeConverter(new galverex.Units.PointTypeConverter<Distance>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Units.PointTypeConverter<Speed>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Units.SizeTypeConverter<Distance>(), false);

			// Qualifying with galverex.Geometry picks the non-generic CoordinateTypeConverter. It
			// is a different type from the two-parameter generic one registered above with the
			// units.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.CoordinateTypeConverter(), false);
			// Coordinate arrays use a dedicated CoordinateArrayTypeConverter rather than an
			// ArrayTypeConverter wrapper. IntCoordinate, Size2D and VectorD3D follow the same
			// approach below.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.CoordinateArrayTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AffineTransform2DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new IntCoordinateTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new IntCoordinateArrayTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new BoolCoordinateTypeConverter(), false);
			// RectF is the only Geometry converter here wrapped with the ";" constructor form.
			// RectD gets no array converter at all.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RectFTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter(new galverex.Geometry.RectFTypeConverter(), ";", NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RectDTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Point2DTypeConverter(), false);
			// This generic ArrayTypeConverter form is given only the naming convention and the
			// element converter type. No separator string and no element instance are passed,
			// unlike the ";" wrappers above.
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter<galverex.Geometry.Point2DTypeConverter>(NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Point3DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter<galverex.Geometry.Point3DTypeConverter>(NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Point3FTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter<galverex.Geometry.Point3FTypeConverter>(NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Size2DTypeConverter(), false);
			// Size2D has its own array converter class, while Size3D below uses the generic
			// ArrayTypeConverter wrapper.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Size2DArrayTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Size3DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new ArrayTypeConverter<galverex.Geometry.Size3DTypeConverter>(NamingConvention.Name), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Bool2DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Bool3DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.VectorD3DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.VectorD3DArrayTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.VectorF3DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.VectorF2DTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.VectorD2DTypeConverter(), false);
			// RangeMinMaxTypeConverter is closed over five unit types: Distance, Speed, Duration,
			// Angle and Ratio. A range over any other unit type gets no converter from this
			// method.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RangeMinMaxTypeConverter<Distance>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RangeMinMaxTypeConverter<Speed>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RangeMinMaxTypeConverter<Duration>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RangeMinMaxTypeConverter<Angle>(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.RangeMinMaxTypeConverter<Ratio>(), false);
			// Each 3D transform kind has its own converter class in galverex.Geometry.Transform3D.
			// This sits alongside the 2D AffineTransform2DTypeConverter registered earlier.
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.RotXTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.RotYTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.RotZTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.TranslateTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.ScaleTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.EyeTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.PerspectiveTransformTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Geometry.Transform3D.Transform3DTypeConverter(), false);
			// The three RangeTypeConverter classes share one simple name across the Double, Float
			// and Integer namespaces. Each is written with its full namespace so the compiler can
			// tell them apart.
			ParameterNode.RegisterTypeConverter(new galverex.Maths.SimpleFormularTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Maths.Double.RangeTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Maths.Float.RangeTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Maths.Integer.RangeTypeConverter(), false);
			// The vector and matrix converters come in double and float pairs. The vector ones are
			// qualified with galverex.Matrices, and the matrix ones are resolved through the
			// import.
			ParameterNode.RegisterTypeConverter(new galverex.Matrices.VectorDTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new MatrixDTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Matrices.VectorFTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new MatrixFTypeConverter(), false);
			// The link converters come from galverex.Translator. They are registered before that
			// Translator is initialised at the end of this method.
			ParameterNode.RegisterTypeConverter(new galverex.Translator.LinkTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new galverex.Translator.RelativeLinkTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new IPAddressTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new AutoBoolTypeConverter(), false);
			ParameterNode.RegisterTypeConverter(new StringWithDefaultTypeConverter(), false);
			// CsvStringTypeConverter is closed over eleven separator types, one registration each.
			// A separator type not listed here gets no CSV converter from this method.
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Comma>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Tab>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Semicolon>(), false);
			// The Point separator is qualified because galverex.Units.Point<> is also in scope.
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<galverex.StringManipulations.Separators.Point>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<VBar>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Colon>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Minus>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Plus>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Slash>(), false);
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Backslash>(), false);
			// Numbersign is the last separator registered. Every RegisterTypeConverter call in
			// this method passes false as its second argument.
			ParameterNode.RegisterTypeConverter(new CsvStringTypeConverter<Numbersign>(), false);

			// Load all available translated texts
			galverex.Translator.Translator.Init(Assembly.GetName().Name, galverex.Translator.Language.English, galverex.Translator.Language.German);
			// Init receives this assembly's simple name together with English and German. The
			// current language is set to English only after that call has returned.
			galverex.Translator.Translator.CurrentLanguage = galverex.Translator.Language.English;
		}
}
