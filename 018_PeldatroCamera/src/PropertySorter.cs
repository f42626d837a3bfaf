/*
 * Lets a type converter order an object's properties in a property grid by a number set on each
 * with PropertyOrderAttribute. PropertySorter wraps each property's name and order in a
 * PropertyOrderPair, sorts the pairs and reorders the descriptor collection by the resulting
 * names.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace Peldatro.Camera
{    
   
   [AttributeUsage(AttributeTargets.Property)]
   public class PropertyOrderAttribute:Attribute
   {
      private int _order;

      public PropertyOrderAttribute(int order)
      {
         _order = order;         
      }

      public int Order
      {
         get { return _order; }
      }
   }

   public class PropertyOrderPair : System.IComparable
   {
      private int _order;
      private string _name;

      public string Name
      {
         get { return _name; }
      }
      
      public PropertyOrderPair(string name,int order)
      {
         _order = order;
         _name = name;
      }
      
      #region IComparable Members

      /// <summary>
      /// Lower order sorts first, and equal orders fall back to String.Compare on names; for
      /// example (B,1), (A,1), (C,0) sort as C, A, B. The argument must be a PropertyOrderPair or
      /// the cast throws.
      /// </summary>
      public int CompareTo(object obj)
      {
         int otherOrder = ((PropertyOrderPair)obj)._order;
         if (otherOrder == _order) 
         {
            string otherName = ((PropertyOrderPair)obj)._name;
            return String.Compare(_name,otherName);
         }
         else
            if (otherOrder > _order)
         {
            return -1;
         }
         else
         {
            return 1;
         }
      }
      #endregion
   }

   public class PropertySorter : ExpandableObjectConverter
   {
      public override bool GetPropertiesSupported(ITypeDescriptorContext context)
      {
         return true;
      }

      public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
      {
         PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value,attributes);
         
         ArrayList orderedProperties = new ArrayList();
         foreach (PropertyDescriptor pd in pdc)
         {
            Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
            if(attribute != null)
            {
               PropertyOrderAttribute poa = (PropertyOrderAttribute) attribute;
               orderedProperties.Add(new PropertyOrderPair(pd.Name,poa.Order));
            }
            else 
            {
               // Properties without the attribute get order 0, so they come after negative orders
               // and before positive ones.
               orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));               
            }
         }
         orderedProperties.Sort();

         ArrayList names = new ArrayList();
         foreach (PropertyOrderPair pop in orderedProperties)
         {
            names.Add(pop.Name);
         }

         // Sort with a name array puts those names first in that order; since every property is
         // listed, the whole collection follows the sorted order.
         return pdc.Sort((string[])names.ToArray(typeof(string)));
      }
   }
}
