/*
 * Extension helpers that turn byte arrays into numbers and numbers into byte arrays in a chosen
 * order. With lowFirst true they use BitConverter directly in the machine's order; with false they
 * reverse the bytes, which is how the command classes read and write the high-byte-first Modbus
 * fields.
 */
using System; 
 
namespace StepMotors { 
    public static partial class Modbus { 
	  /// <summary>
	  /// Example with lowFirst false: bytes 00 00 01 F4 at start are copied, reversed to F4 01 00
	  /// 00 and read as 500 on a little-endian machine; start plus 4 must stay inside the array.
	  /// </summary>
	  internal static Int32 ToInt32(this Byte[] buf, Boolean lowFirst, Int32 start) { 
            if (lowFirst) { 
		        return BitConverter.ToInt32(buf, start); 
            } 
		
		    var temp = new Byte[4]; 
		    Array.Copy(buf, start, temp, 0, temp.Length); 
		    Array.Reverse(temp, 0, temp.Length); 
		    return BitConverter.ToInt32(temp, 0); 
		} 

		internal static Single ToSingle(this Byte[] buf, Boolean lowFirst, Int32 start) { 
		    if (lowFirst) { 
		        return BitConverter.ToSingle(buf, start); 
		    } 
		
		    var temp = new Byte[4]; 
		    Array.Copy(buf, start, temp, 0, temp.Length); 
		    Array.Reverse(temp, 0, temp.Length); 
		    return BitConverter.ToSingle(temp, 0); 
		} 

		internal static UInt16 ToUInt16(this Byte[] buf, Boolean lowFirst, Int32 start) { 
		    if (lowFirst) { 
		        return BitConverter.ToUInt16(buf, start); 
		    } 
		
		    var temp = new Byte[2]; 
		    Array.Copy(buf, start, temp, 0, temp.Length); 
		    Array.Reverse(temp, 0, temp.Length); 
		    return BitConverter.ToUInt16(temp, 0); 
		} 
		
		/// <summary>
		/// Example: 300 with lowFirst false becomes 01 2C on a little-endian machine.
		/// </summary>
		internal static Byte[] GetBytes(this Int16 value, Boolean lowFirst) { 
		    if (lowFirst) { 
		        return BitConverter.GetBytes(value); 
		    } 
		
		    Byte[] temp = BitConverter.GetBytes(value); 
		    Array.Reverse(temp); 
		    return temp; 
		} 

		internal static Byte[] GetBytes(this Int32 value, Boolean lowFirst) { 
		    if (lowFirst) { 
		        return BitConverter.GetBytes(value); 
		    } 
		
		    Byte[] temp = BitConverter.GetBytes(value); 
		    Array.Reverse(temp); 
		    return temp; 
		} 
    } 
}
