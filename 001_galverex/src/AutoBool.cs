/*
 * A three-valued boolean whose State is False, True or Auto. It converts implicitly from bool and
 * to and from State, but only explicitly to bool. Equality compares the stored State, and a
 * comparison with a bool matches only True or False, so Auto equals neither bool value.
 */
using System;
using System.ComponentModel;
using galverex.TypeConverters;

namespace galverex
{
    [Serializable]
	[TypeConverter(typeof(AutoBoolTypeConvertert))]
	public struct AutoBool
	{
		#region 公開型

		public enum State
		{
			False = 0,
			True = 1,
			Auto = -1,
		}

		#endregion

		#region 公開フィールド

		public static AutoBool False = new AutoBool(State.False);
		public static AutoBool True = new AutoBool(State.True);
		public static AutoBool Auto = new AutoBool(State.Auto);

		#endregion

		#region 非公開フィールド

		/// <summary>
		/// The default struct value holds 0, which is State.False.
		/// </summary>
		private State _state;

		#endregion

		#region 公開コンストラクタ

		public AutoBool(State state)
		{
			_state = state;
		}

		public AutoBool(bool val)
		{
			_state = val ? State.True : State.False;
		}

		#endregion

		#region 公開メンバ関数

		//bool型からは暗黙的に、bool型へは明示的に変換を行うことができる
		
		public static implicit operator AutoBool(bool val)
		{
			return new AutoBool(val);
		}

		public static implicit operator AutoBool(State val)
		{
			return new AutoBool(val);
		}

		public static implicit operator AutoBool.State(AutoBool val)
		{
			return val._state;
		}

		public static explicit operator bool(AutoBool val)
		{
			// Auto has no bool meaning, so (bool)AutoBool.Auto throws while (bool)AutoBool.True
			// gives true.
			if(val._state == State.Auto)
				throw new InvalidCastException();
			else
				return val._state == State.True ? true : false;
		}

		public static bool operator ==(AutoBool v1, AutoBool v2)
		{
			return v1._state == v2._state;
		}

		public static bool operator !=(AutoBool v1, AutoBool v2)
		{
			return v1._state != v2._state;
		}

		//AutoBool == bool の比較を行うことができる

		public static bool operator ==(bool v1, AutoBool v2)
		{
			// Auto fails both cases, so Auto == false is false and Auto != false is true.
			return (v1 == true && v2._state == State.True) || (v1 == false && v2._state == State.False);
		}

		public static bool operator ==(AutoBool v1, bool v2)
		{
			return (v2 == true && v1._state == State.True) || (v2 == false && v1._state == State.False);
		}

		public static bool operator !=(bool v1, AutoBool v2)
		{
			return !(v1 == v2);
		}

		public static bool operator !=(AutoBool v1, bool v2)
		{
			return !(v1 == v2);
		}


		/// <summary>
		/// Only a boxed AutoBool or State can match; a boxed bool falls through to false, so
		/// AutoBool.True.Equals(true) is false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;

			if(obj is AutoBool)
			{
				AutoBool t = (AutoBool)obj;
				return t == this;
			}
			else if(obj is State)
			{
				State s = (State)obj;
				return s == _state;
			}

			return false;
		}

		public override string ToString()
		{
			switch(_state)
			{
				case State.False:
					return "False";
				case State.True:
					return "True";
				case State.Auto:
					return "Auto";
				default:
					// Reached only for a State value outside the three named members, such as one
					// cast from an int.
					throw new InvalidProgramException();
			}
		}
		
		public override int GetHashCode()
		{
			// Hashing the underlying int gives equal states equal hashes, which matches ==.
			return ((int)_state).GetHashCode();
		}

		#endregion
	}
}
