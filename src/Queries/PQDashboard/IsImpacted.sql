SELECT CASE WHEN EXISTS (
	SELECT 1
	FROM {0}FacilityAudit fa
	JOIN {0}Equipment e ON e.FacilityAuditID = fa.ID
	JOIN {0}AuditCurve ac ON ac.EquipmentID = e.ID
	JOIN (
		SELECT 'USER' AS TestCurveDB, TestCurveID, Magnitude, Duration FROM {0}TestCurvePoint
		UNION ALL
		SELECT 'PELMETRA', TestCurveID, Magnitude, Duration FROM PELMETRA_SHR.TestCurvePoint
	) p ON p.TestCurveDB = ac.TestCurveDB AND p.TestCurveID = ac.TestCurveID
	WHERE fa.FacilityID = @facilityID AND p.Duration <= @duration AND p.Magnitude >= @magnitude
) THEN 1 ELSE 0 END
