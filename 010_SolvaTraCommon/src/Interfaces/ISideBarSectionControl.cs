namespace SolvaTra.Common.Interfaces
{
    
}
