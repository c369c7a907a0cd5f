SELECT * FROM {0}TestCurve WHERE ComponentID = @componentID
