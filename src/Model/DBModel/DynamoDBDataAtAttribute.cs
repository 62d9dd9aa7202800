/*
 * Declares an empty internal attribute class with no members or usage settings.
 */
using System;

namespace Model.DBModel
{
    class DynamoDBDataAtAttribute: System.Attribute
    {
    }
}
