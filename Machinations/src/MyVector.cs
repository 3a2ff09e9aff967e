/*
 * A mutable 2D vector of doubles: Clone, Subtract and Distance return new values, while Normalize,
 * ScaleBy and IncrementBy change X and Y in place.
 */
using System;
namespace Machinations {
	public class MyVector {
		public double X;
		public double Y;
		public MyVector() { X = 0; Y = 0; }
		public MyVector(double x, double y) { X = x; Y = y; }
		public MyVector Clone() { return new MyVector(X, Y); }
		public MyVector Subtract(MyVector myVector) { return new MyVector(X - myVector.X, Y - myVector.Y); }
		/// <summary>
		/// Returns the length from before scaling, e.g. (3,4) becomes (0.6,0.8) and returns 5; a
		/// zero vector stays unchanged and returns 0.
		/// </summary>
		public double Normalize() {
			double length = Length();
			if(length != 0) {
				X /= length;
				Y /= length;
			}
			return length;
		}
		public double Length() { return (Math.Sqrt(X * X + Y * Y)); }
		public void ScaleBy(double d) {
			X *= d;
			Y *= d;
		}
		public void IncrementBy(MyVector other) {
			X += other.X;
			Y += other.Y;
		}
		public double DotProduct(MyVector other) { return X * other.X + Y * other.Y; }
		public static double Distance(MyVector v1, MyVector v2) { return (Math.Sqrt(Math.Pow(v1.X - v2.X, 2) + Math.Pow(v1.Y - v2.Y, 2))); }
	}

}
