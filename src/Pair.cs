/// <summary>
/// Mutable pair of two values, set through constructor or properties.
/// </summary>
public class Pair<T,U> 
{
	public Pair() 
	{
	}
	
	public Pair(T first, U second) 
	{
		this.First = first;
		this.Second = second;
	}
	
	public T First { get; set; }
	public U Second { get; set; }
};
